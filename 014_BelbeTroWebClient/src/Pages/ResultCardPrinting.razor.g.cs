#pragma warning disable 1591

namespace BelbeTro.Web.Client.Pages
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.JSInterop;
#nullable restore
#nullable disable
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/exams/result-cards")]
    public class ResultCardPrinting : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Result Card Printing");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "result-print-page " + (isPrintMode ? "print-mode" : null));
            __builder.AddAttribute(6, "b-97kasqzt5w");
            __builder.OpenElement(7, "header");
            __builder.AddAttribute(8, "class", "page-head");
            __builder.AddAttribute(9, "b-97kasqzt5w");
            __builder.AddMarkupContent(10, "<div b-97kasqzt5w><div class=\"eyebrow\" b-97kasqzt5w>Exam Management</div><h1 b-97kasqzt5w>Result Card Printing</h1><p b-97kasqzt5w>Filter, preview, and print complete academic result cards.</p></div>\n        ");
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(11);
            __builder.AddComponentParameter(12, "class", "back-link");
            __builder.AddComponentParameter(13, "href", "/exams");
            __builder.AddAttribute(14, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(15, "Exam Dashboard");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            if (!isPrintMode)
            {
                __builder.OpenComponent<global::BelbeTro.Web.Client.ExamModuleTabs>(16);
                __builder.CloseComponent();
            }
            if (!isReady)
            {
                __builder.AddMarkupContent(17, "<section class=\"panel empty-state\" b-97kasqzt5w>Sign in from Home to print result cards.</section>");
            }
            else if (!hasAccess)
            {
                __builder.AddMarkupContent(18, "<section class=\"panel empty-state\" b-97kasqzt5w>Your role does not have access to result cards.</section>");
            }
            else
            {
                __builder.OpenElement(19, "section");
                __builder.AddAttribute(20, "class", "panel result-card-panel");
                __builder.AddAttribute(21, "b-97kasqzt5w");
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "class", "result-print-controls");
                __builder.AddAttribute(24, "b-97kasqzt5w");
                __builder.AddMarkupContent(25, "<div b-97kasqzt5w><h2 b-97kasqzt5w>Result card filters</h2><p b-97kasqzt5w>Select the required scope, then preview cards before printing.</p></div>\n                ");
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "result-filter-grid");
                __builder.AddAttribute(28, "b-97kasqzt5w");

                __builder.OpenElement(29, "label");
                __builder.AddAttribute(30, "b-97kasqzt5w");
                __builder.AddContent(31, "Exam term");
                __builder.OpenElement(32, "select");
                __builder.AddAttribute(33, "class", "input");
                __builder.AddAttribute(34, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(termId));
                __builder.AddAttribute(35, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<long>(__value => {
                    termId = __value;
                    return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(OnTermChanged);
                }, termId), termId));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(36, "b-97kasqzt5w");
                __builder.OpenElement(37, "option");
                __builder.AddAttribute(38, "value", "0");
                __builder.AddAttribute(39, "b-97kasqzt5w");
                __builder.AddContent(40, "Select term");
                __builder.CloseElement();
                foreach (var term in terms)
                {
                    __builder.OpenElement(41, "option");
                    __builder.AddAttribute(42, "value", term.ExamTermId);
                    __builder.AddAttribute(43, "b-97kasqzt5w");
                    __builder.AddContent(44, term.TermName);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(45, "\n                    ");

                __builder.OpenElement(46, "label");
                __builder.AddAttribute(47, "b-97kasqzt5w");
                __builder.AddContent(48, "Campus");
                __builder.OpenElement(49, "select");
                __builder.AddAttribute(50, "class", "input");
                __builder.AddAttribute(51, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(campusId));
                __builder.AddAttribute(52, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<long>(__value => {
                    campusId = __value;
                    return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(OnCampusChanged);
                }, campusId), campusId));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(53, "b-97kasqzt5w");
                __builder.OpenElement(54, "option");
                __builder.AddAttribute(55, "value", "0");
                __builder.AddAttribute(56, "b-97kasqzt5w");
                __builder.AddContent(57, "All campuses");
                __builder.CloseElement();
                foreach (var campus in campuses)
                {
                    __builder.OpenElement(58, "option");
                    __builder.AddAttribute(59, "value", campus.Id);
                    __builder.AddAttribute(60, "b-97kasqzt5w");
                    __builder.AddContent(61, campus.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(62, "\n                    ");

                __builder.OpenElement(63, "label");
                __builder.AddAttribute(64, "b-97kasqzt5w");
                __builder.AddContent(65, "Grade");
                __builder.OpenElement(66, "select");
                __builder.AddAttribute(67, "class", "input");
                __builder.AddAttribute(68, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(gradeId));
                __builder.AddAttribute(69, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<long>(__value => {
                    gradeId = __value;
                    return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(OnGradeChanged);
                }, gradeId), gradeId));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(70, "b-97kasqzt5w");
                __builder.OpenElement(71, "option");
                __builder.AddAttribute(72, "value", "0");
                __builder.AddAttribute(73, "b-97kasqzt5w");
                __builder.AddContent(74, "All grades");
                __builder.CloseElement();
                foreach (var grade in grades)
                {
                    __builder.OpenElement(75, "option");
                    __builder.AddAttribute(76, "value", grade.Id);
                    __builder.AddAttribute(77, "b-97kasqzt5w");
                    __builder.AddContent(78, grade.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(79, "\n                    ");

                __builder.OpenElement(80, "label");
                __builder.AddAttribute(81, "b-97kasqzt5w");
                __builder.AddContent(82, "Section");
                __builder.OpenElement(83, "select");
                __builder.AddAttribute(84, "class", "input");
                __builder.AddAttribute(85, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(sectionId));
                __builder.AddAttribute(86, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<long>(__value => {
                    sectionId = __value;
                    return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(ClearPreview);
                }, sectionId), sectionId));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(87, "b-97kasqzt5w");
                __builder.OpenElement(88, "option");
                __builder.AddAttribute(89, "value", "0");
                __builder.AddAttribute(90, "b-97kasqzt5w");
                __builder.AddContent(91, "All sections");
                __builder.CloseElement();
                foreach (var section in filteredSections)
                {
                    __builder.OpenElement(92, "option");
                    __builder.AddAttribute(93, "value", section.Id);
                    __builder.AddAttribute(94, "b-97kasqzt5w");
                    __builder.AddContent(95, section.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(96, "\n                ");

                __builder.OpenElement(97, "div");
                __builder.AddAttribute(98, "class", "result-print-actions");
                __builder.AddAttribute(99, "b-97kasqzt5w");
                __builder.OpenElement(100, "span");
                __builder.AddAttribute(101, "class", "preview-state");
                __builder.AddAttribute(102, "b-97kasqzt5w");
                __builder.AddContent(103, hasPreviewed ? $"{cards.Count} card(s) ready" : "Preview required");
                __builder.CloseElement();
                __builder.AddMarkupContent(104, "\n                    ");
                __builder.OpenElement(105, "button");
                __builder.AddAttribute(106, "class", "primary");
                __builder.AddAttribute(107, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadPreviewAsync));
                __builder.AddAttribute(108, "disabled", termId == 0 || isBusy);
                __builder.AddAttribute(109, "b-97kasqzt5w");
                __builder.AddContent(110, isBusy ? "Loading..." : "Preview cards");
                __builder.CloseElement();
                __builder.AddMarkupContent(111, "\n                    ");
                __builder.OpenElement(112, "button");
                __builder.AddAttribute(113, "class", "secondary");
                __builder.AddAttribute(114, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PrintAsync));
                __builder.AddAttribute(115, "disabled", !hasPreviewed || cards.Count == 0 || isBusy);
                __builder.AddAttribute(116, "b-97kasqzt5w");
                __builder.AddMarkupContent(117, "<i class=\"bi bi-printer\" b-97kasqzt5w></i> ");
                __builder.AddContent(118, hasPreviewed ? $"Print {cards.Count} card(s)" : "Print cards");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(119, "\n            ");

                __builder.OpenElement(120, "div");
                __builder.AddAttribute(121, "class", "screen-only");
                __builder.AddAttribute(122, "b-97kasqzt5w");
                __builder.OpenComponent<global::BelbeTro.Web.Client.ActionableStatus>(123);
                __builder.AddComponentParameter(124, "Message", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(statusMessage));
                __builder.CloseComponent();
                __builder.CloseElement();
                if (!hasPreviewed)
                {
                    __builder.AddMarkupContent(125, "<div class=\"empty-state\" b-97kasqzt5w>No preview loaded. Select an exam term and click <strong b-97kasqzt5w>Preview cards</strong>.</div>");
                }
                else if (cards.Count == 0)
                {
                    __builder.AddMarkupContent(126, "<div class=\"empty-state\" b-97kasqzt5w>No generated report cards match these filters. Generate them from Results &amp; Analytics first.</div>");
                }
                else
                {
                    __builder.OpenElement(127, "div");
                    __builder.AddAttribute(128, "class", "result-card-print-area");
                    __builder.AddAttribute(129, "b-97kasqzt5w");
                    foreach (var card in cards)
                    {
                        __builder.OpenElement(130, "article");
                        __builder.AddAttribute(131, "class", "result-card");
                        __builder.AddAttribute(132, "b-97kasqzt5w");
                        __builder.OpenElement(133, "header");
                        __builder.AddAttribute(134, "class", "result-card-head");
                        __builder.AddAttribute(135, "b-97kasqzt5w");
                        __builder.OpenElement(136, "img");
                        __builder.AddAttribute(137, "src", "/school-assets/logo1.png");
                        __builder.AddAttribute(138, "alt", card.SchoolName + " logo");
                        __builder.AddAttribute(139, "b-97kasqzt5w");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(140, "\n                                ");
                        __builder.OpenElement(141, "div");
                        __builder.AddAttribute(142, "b-97kasqzt5w");
                        __builder.OpenElement(143, "h2");
                        __builder.AddAttribute(144, "b-97kasqzt5w");
                        __builder.AddContent(145, card.SchoolName);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(146, "<p b-97kasqzt5w>Academic Result Card</p>");
                        __builder.OpenElement(147, "strong");
                        __builder.AddAttribute(148, "b-97kasqzt5w");
                        __builder.AddContent(149, card.TermName);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(150, "\n                                ");
                        __builder.OpenElement(151, "div");
                        __builder.AddAttribute(152, "class", "verification");
                        __builder.AddAttribute(153, "b-97kasqzt5w");
                        __builder.AddMarkupContent(154, "<span b-97kasqzt5w>Verification</span>");
                        __builder.OpenElement(155, "code");
                        __builder.AddAttribute(156, "b-97kasqzt5w");
                        __builder.AddContent(157, card.VerificationCode);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(158, "\n                            ");

                        __builder.OpenElement(159, "dl");
                        __builder.AddAttribute(160, "class", "student-details");
                        __builder.AddAttribute(161, "b-97kasqzt5w");
                        __builder.OpenElement(162, "div");
                        __builder.AddAttribute(163, "b-97kasqzt5w");
                        __builder.AddMarkupContent(164, "<dt b-97kasqzt5w>Student</dt>");
                        __builder.OpenElement(165, "dd");
                        __builder.AddAttribute(166, "b-97kasqzt5w");
                        __builder.AddContent(167, card.StudentName);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(168, "div");
                        __builder.AddAttribute(169, "b-97kasqzt5w");
                        __builder.AddMarkupContent(170, "<dt b-97kasqzt5w>Student code</dt>");
                        __builder.OpenElement(171, "dd");
                        __builder.AddAttribute(172, "b-97kasqzt5w");
                        __builder.AddContent(173, card.StudentCode);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(174, "div");
                        __builder.AddAttribute(175, "b-97kasqzt5w");
                        __builder.AddMarkupContent(176, "<dt b-97kasqzt5w>Roll number</dt>");
                        __builder.OpenElement(177, "dd");
                        __builder.AddAttribute(178, "b-97kasqzt5w");
                        __builder.AddContent(179, card.RollNumber ?? "-");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(180, "\n                                ");
                        __builder.OpenElement(181, "div");
                        __builder.AddAttribute(182, "b-97kasqzt5w");
                        __builder.AddMarkupContent(183, "<dt b-97kasqzt5w>Campus</dt>");
                        __builder.OpenElement(184, "dd");
                        __builder.AddAttribute(185, "b-97kasqzt5w");
                        __builder.AddContent(186, card.CampusName);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(187, "div");
                        __builder.AddAttribute(188, "b-97kasqzt5w");
                        __builder.AddMarkupContent(189, "<dt b-97kasqzt5w>Grade</dt>");
                        __builder.OpenElement(190, "dd");
                        __builder.AddAttribute(191, "b-97kasqzt5w");
                        __builder.AddContent(192, card.GradeName);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(193, "div");
                        __builder.AddAttribute(194, "b-97kasqzt5w");
                        __builder.AddMarkupContent(195, "<dt b-97kasqzt5w>Section</dt>");
                        __builder.OpenElement(196, "dd");
                        __builder.AddAttribute(197, "b-97kasqzt5w");
                        __builder.AddContent(198, card.SectionName ?? "-");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(199, "\n                            ");

                        __builder.OpenElement(200, "div");
                        __builder.AddAttribute(201, "class", "result-summary");
                        __builder.AddAttribute(202, "b-97kasqzt5w");
                        __builder.OpenElement(203, "div");
                        __builder.AddAttribute(204, "b-97kasqzt5w");
                        __builder.AddMarkupContent(205, "<span b-97kasqzt5w>Overall</span>");
                        __builder.OpenElement(206, "strong");
                        __builder.AddAttribute(207, "b-97kasqzt5w");
                        __builder.AddContent(208, card.Percentage.ToString("0.00"));
                        __builder.AddContent(209, "%");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(210, "div");
                        __builder.AddAttribute(211, "b-97kasqzt5w");
                        __builder.AddMarkupContent(212, "<span b-97kasqzt5w>Grade</span>");
                        __builder.OpenElement(213, "strong");
                        __builder.AddAttribute(214, "b-97kasqzt5w");
                        __builder.AddContent(215, card.OverallGrade ?? "-");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(216, "div");
                        __builder.AddAttribute(217, "b-97kasqzt5w");
                        __builder.AddMarkupContent(218, "<span b-97kasqzt5w>Grade position</span>");
                        __builder.OpenElement(219, "strong");
                        __builder.AddAttribute(220, "b-97kasqzt5w");
                        __builder.AddContent(221, card.GradePosition);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(222, "div");
                        __builder.AddAttribute(223, "b-97kasqzt5w");
                        __builder.AddMarkupContent(224, "<span b-97kasqzt5w>Section position</span>");
                        __builder.OpenElement(225, "strong");
                        __builder.AddAttribute(226, "b-97kasqzt5w");
                        __builder.AddContent(227, card.SectionPosition);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(228, "div");
                        __builder.AddAttribute(229, "b-97kasqzt5w");
                        __builder.AddMarkupContent(230, "<span b-97kasqzt5w>Attendance</span>");
                        __builder.OpenElement(231, "strong");
                        __builder.AddAttribute(232, "b-97kasqzt5w");
                        __builder.AddContent(233, card.AttendancePercent.ToString("0.00"));
                        __builder.AddContent(234, "%");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(235, "\n                            ");

                        __builder.OpenElement(236, "table");
                        __builder.AddAttribute(237, "class", "result-subjects");
                        __builder.AddAttribute(238, "b-97kasqzt5w");
                        __builder.OpenElement(239, "thead");
                        __builder.AddAttribute(240, "b-97kasqzt5w");
                        __builder.OpenElement(241, "tr");
                        __builder.AddAttribute(242, "b-97kasqzt5w");
                        __builder.AddMarkupContent(243, "<th b-97kasqzt5w>Subject</th>");
                        __builder.AddMarkupContent(244, "<th b-97kasqzt5w>Maximum</th>");
                        __builder.AddMarkupContent(245, "<th b-97kasqzt5w>Obtained</th>");
                        __builder.AddMarkupContent(246, "<th b-97kasqzt5w>Percent</th>");
                        __builder.AddMarkupContent(247, "<th b-97kasqzt5w>Grade</th>");
                        __builder.AddMarkupContent(248, "<th b-97kasqzt5w>Position</th>");
                        if (HasSubjectAttendance(card))
                        {
                            __builder.AddMarkupContent(249, "<th b-97kasqzt5w>Attendance</th>");
                        }
                        __builder.AddMarkupContent(250, "<th b-97kasqzt5w>Teacher remarks</th>");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(251, "\n                                ");
                        __builder.OpenElement(252, "tbody");
                        __builder.AddAttribute(253, "b-97kasqzt5w");
                        foreach (var subject in card.Subjects)
                        {
                            __builder.OpenElement(254, "tr");
                            __builder.AddAttribute(255, "b-97kasqzt5w");
                            __builder.OpenElement(256, "td");
                            __builder.AddAttribute(257, "b-97kasqzt5w");
                            __builder.AddContent(258, subject.SubjectName);
                            __builder.CloseElement();
                            __builder.OpenElement(259, "td");
                            __builder.AddAttribute(260, "b-97kasqzt5w");
                            __builder.AddContent(261, subject.MaximumMarks.ToString("0.##"));
                            __builder.CloseElement();
                            __builder.OpenElement(262, "td");
                            __builder.AddAttribute(263, "b-97kasqzt5w");
                            __builder.AddContent(264, subject.ObtainedMarks.ToString("0.##"));
                            __builder.CloseElement();
                            __builder.OpenElement(265, "td");
                            __builder.AddAttribute(266, "b-97kasqzt5w");
                            __builder.AddContent(267, subject.Percentage.ToString("0.00"));
                            __builder.AddContent(268, "%");
                            __builder.CloseElement();
                            __builder.OpenElement(269, "td");
                            __builder.AddAttribute(270, "b-97kasqzt5w");
                            __builder.AddContent(271, subject.GradeName ?? "-");
                            __builder.CloseElement();
                            __builder.OpenElement(272, "td");
                            __builder.AddAttribute(273, "b-97kasqzt5w");
                            __builder.AddContent(274, subject.SubjectPosition);
                            __builder.CloseElement();
                            if (HasSubjectAttendance(card))
                            {
                                __builder.OpenElement(275, "td");
                                __builder.AddAttribute(276, "b-97kasqzt5w");
                                __builder.AddContent(277, subject.AttendancePercent is null ? "Not recorded" : $"{subject.AttendancePercent:0.00}%");
                                __builder.CloseElement();
                            }
                            __builder.OpenElement(278, "td");
                            __builder.AddAttribute(279, "b-97kasqzt5w");
                            __builder.AddContent(280, subject.TeacherRemarks ?? "-");
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.AddMarkupContent(281, "\n                                ");
                        __builder.OpenElement(282, "tfoot");
                        __builder.AddAttribute(283, "b-97kasqzt5w");
                        __builder.OpenElement(284, "tr");
                        __builder.AddAttribute(285, "b-97kasqzt5w");
                        __builder.AddMarkupContent(286, "<th b-97kasqzt5w>Total</th>");
                        __builder.OpenElement(287, "th");
                        __builder.AddAttribute(288, "b-97kasqzt5w");
                        __builder.AddContent(289, card.Subjects.Sum(subject => subject.MaximumMarks).ToString("0.##"));
                        __builder.CloseElement();
                        __builder.OpenElement(290, "th");
                        __builder.AddAttribute(291, "b-97kasqzt5w");
                        __builder.AddContent(292, card.TotalMarks.ToString("0.##"));
                        __builder.CloseElement();
                        __builder.OpenElement(293, "th");
                        __builder.AddAttribute(294, "b-97kasqzt5w");
                        __builder.AddContent(295, card.Percentage.ToString("0.00"));
                        __builder.AddContent(296, "%");
                        __builder.CloseElement();
                        __builder.OpenElement(297, "th");
                        __builder.AddAttribute(298, "colspan", HasSubjectAttendance(card) ? 4 : 3);
                        __builder.AddAttribute(299, "b-97kasqzt5w");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(300, "\n                            ");

                        __builder.OpenElement(301, "div");
                        __builder.AddAttribute(302, "class", "result-remarks");
                        __builder.AddAttribute(303, "b-97kasqzt5w");
                        __builder.AddMarkupContent(304, "<span b-97kasqzt5w>Class teacher remarks</span>");
                        __builder.OpenElement(305, "p");
                        __builder.AddAttribute(306, "b-97kasqzt5w");
                        __builder.AddContent(307, card.TeacherRemarks ?? "Satisfactory progress. Continue working consistently.");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(308, "\n                            ");
                        __builder.AddMarkupContent(309, "<footer b-97kasqzt5w><span b-97kasqzt5w>Class Teacher</span><span b-97kasqzt5w>Examiner</span><span b-97kasqzt5w>Principal</span></footer>");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
       
    bool initialized;
    bool isBusy;
    bool isPrintMode;
    bool hasPreviewed;
    IReadOnlyCollection<ExamTermResponse> terms = Array.Empty<ExamTermResponse>();
    IReadOnlyCollection<MasterDataOptionResponse> campuses = Array.Empty<MasterDataOptionResponse>();
    IReadOnlyCollection<MasterDataOptionResponse> grades = Array.Empty<MasterDataOptionResponse>();
    IReadOnlyCollection<SectionOptionResponse> sections = Array.Empty<SectionOptionResponse>();
    List<PrintableResultCardResponse> cards = [];
    string? statusMessage;
    long termId;
    long campusId;
    long gradeId;
    long sectionId;

    [Inject] IJSRuntime Js { get; set; } = default!;
    [Inject] BelbeTroApiClient ApiClient { get; set; } = default!;
    bool isReady => ApiClient.IsAuthenticated;
    bool hasAccess => RoleAccessMatrix.CanAccessRoute("/exams/result-cards", ApiClient.Session?.Roles);
    IReadOnlyList<SectionOptionResponse> filteredSections => sections
        .Where(section => (campusId == 0 || section.CampusId == campusId)
            && (gradeId == 0 || section.GradeLevelId == gradeId))
        .OrderBy(section => section.Name)
        .ToArray();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        if (isReady && hasAccess)
        {
            var termTask = ApiClient.GetExamTermsAsync();
            var campusTask = ApiClient.GetCampusOptionsAsync();
            var gradeTask = ApiClient.GetGradeOptionsAsync();
            var sectionTask = ApiClient.GetCascadingSectionOptionsAsync();
            await Task.WhenAll(termTask, campusTask, gradeTask, sectionTask);
            terms = await termTask;
            campuses = await campusTask;
            grades = await gradeTask;
            sections = await sectionTask;
        }
        StateHasChanged();
    }

    void ClearPreview()
    {
        cards.Clear();
        hasPreviewed = false;
        statusMessage = null;
    }

    void OnTermChanged()
    {
        var term = terms.FirstOrDefault(item => item.ExamTermId == termId);
        campusId = term?.CampusId ?? 0;
        gradeId = 0;
        sectionId = 0;
        ClearPreview();
    }

    void OnCampusChanged()
    {
        gradeId = 0;
        sectionId = 0;
        ClearPreview();
    }

    void OnGradeChanged()
    {
        sectionId = 0;
        ClearPreview();
    }

    async Task LoadPreviewAsync()
    {
        isBusy = true;
        statusMessage = null;
        try
        {
            var result = await ApiClient.GetPrintableExamReportCardsAsync(
                termId,
                OptionalId(campusId),
                OptionalId(gradeId),
                OptionalId(sectionId));
            cards = result.ToList();
            hasPreviewed = true;
            statusMessage = cards.Count == 0
                ? "No result cards matched the selected filters."
                : $"{cards.Count} result card(s) are ready to print.";
        }
        finally
        {
            isBusy = false;
        }
    }

    async Task PrintAsync()
    {
        if (cards.Count == 0)
        {
            return;
        }

        isPrintMode = true;
        StateHasChanged();
        await Task.Delay(100);
        await Js.InvokeVoidAsync("belbeTroPrint.whenImagesReady", ".result-card-print-area");
        isPrintMode = false;
    }

    static bool HasSubjectAttendance(PrintableResultCardResponse card)
        => card.Subjects.Any(subject => subject.AttendancePercent.HasValue);

    static long? OptionalId(long value) => value == 0 ? null : value;
#nullable disable
    }
}
#pragma warning restore 1591
