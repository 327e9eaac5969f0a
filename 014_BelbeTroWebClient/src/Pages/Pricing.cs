/*
 * Renders a public pricing page that loads a plan catalog from the API, shows each plan's
 * per-student rates and monthly totals for a visitor-chosen student capacity, and lets the visitor
 * start a hosted Stripe checkout for one plan. The catalog is fetched once after the first render,
 * and until it arrives the loading flag keeps a spinner in place. StudentCapacity is shared by the
 * slider, the number box, every plan card and the checkout dialog, so changing it re-prices
 * everything on the next render. Choosing a plan sets selectedPlan, which opens the dialog.
 * StartStripeCheckoutAsync then posts the plan, capacity and contact fields and does a full-page
 * navigation to the returned checkout URL, while checkoutBusy blocks double submits and closing
 * the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Microsoft.AspNetCore.Components.Route("/pricing")]
[Microsoft.AspNetCore.Components.Layout(typeof(BelbeTro.Web.Client.Layout.PublicLayout))]
public class Pricing : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Null both before the fetch finishes and after it fails, so the render uses the loading flag
    /// to tell those two cases apart.
    /// </summary>
    private PublicPricingCatalogResponse? catalog;
    /// <summary>
    /// When non-null, the checkout dialog is shown for this plan. It points at an entry of
    /// catalog.Plans and is cleared only by CloseCheckout.
    /// </summary>
    private PublicPricingPlanResponse? selectedPlan;
    /// <summary>
    /// True only while the checkout request is in flight. It disables the pay button and makes both
    /// CloseCheckout and StartStripeCheckoutAsync return early.
    /// </summary>
    private bool checkoutBusy;
    /// <summary>
    /// Shown under the checkout form when not blank. SelectPlan, CloseCheckout and each new
    /// checkout attempt reset it.
    /// </summary>
    private string? checkoutError;

    /// <summary>
    /// Builds the whole page on every render in this order: title and SEO head, hero, capacity
    /// panel, one of four catalog states, the dialog when a plan is selected, then the FAQ and
    /// long-form sections. Each frame's sequence number is tied to its position in the code, and
    /// the renderer diffs on those numbers, so an edit must keep them unique and in increasing
    /// order.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.AddContent(2, "School ERP Pricing | AlviMex");
        }
        ));
        __builder.CloseComponent();
__builder .AddMarkupContent(3, "\n");
        __builder.OpenComponent<BelbeTro.Web.Client.SeoHead>(4);
__builder .AddComponentParameter(5, "Title", "School ERP Pricing | AlviMex");
__builder .AddComponentParameter(6, "Description", "Compare AlviMex school management software pricing. Core, Standard and Premium school ERP plans with monthly PKR and USD rates by registered-student capacity.");
__builder .AddComponentParameter(7, "Keywords", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>("school management software pricing, school ERP price, school software subscription Pakistan, AlviMex pricing, school management system cost"));
__builder .AddComponentParameter(8, "CanonicalPath", "/pricing");
        __builder.CloseComponent();
__builder .AddMarkupContent(9, "\n\n");
        __builder.OpenElement(10, "main");
        __builder.AddAttribute(11, "class", "pricing-page");
        __builder.AddAttribute(12, "b-eadd4w7fsu");
        __builder.AddMarkupContent(13, "<section class=\"pricing-hero\" b-eadd4w7fsu><span class=\"eyebrow\" b-eadd4w7fsu>School management software pricing</span>\n        <h1 b-eadd4w7fsu>AlviMex school ERP pricing</h1>\n        <p b-eadd4w7fsu>Choose Core, Standard, or Premium school management software. Monthly price follows registered-student capacity. Pay securely in USD through Stripe Checkout.</p>\n        <div class=\"trust-row\" b-eadd4w7fsu><span b-eadd4w7fsu><i class=\"bi bi-check-circle-fill\" b-eadd4w7fsu></i> Package-controlled workflows</span>\n            <span b-eadd4w7fsu><i class=\"bi bi-shield-check\" b-eadd4w7fsu></i> Signed license activation</span>\n            <span b-eadd4w7fsu><i class=\"bi bi-headset\" b-eadd4w7fsu></i> Guided onboarding</span></div></section>\n\n    ");
        __builder.OpenElement(14, "section");
        __builder.AddAttribute(15, "class", "capacity-panel");
        __builder.AddAttribute(16, "aria-labelledby", "capacity-heading");
        __builder.AddAttribute(17, "b-eadd4w7fsu");
        __builder.OpenElement(18, "div");
        __builder.AddAttribute(19, "b-eadd4w7fsu");
        __builder.AddMarkupContent(20, "<span b-eadd4w7fsu>Student registration capacity</span>\n            ");
        __builder.OpenElement(21, "h2");
        __builder.AddAttribute(22, "id", "capacity-heading");
        __builder.AddAttribute(23, "b-eadd4w7fsu");
        __builder.AddContent(24, "Plan for ");
        __builder.OpenElement(25, "strong");
        __builder.AddAttribute(26, "b-eadd4w7fsu");
        // N0 formats with group separators in the current culture, for example 1500 becomes
        // "1,500" under an English culture.
        __builder.AddContent(27, StudentCapacity.ToString("N0"));
        __builder.CloseElement();
        __builder.AddContent(28, " students");
        __builder.CloseElement();
        __builder.AddMarkupContent(29, "\n            ");
        __builder.AddMarkupContent(30, "<p b-eadd4w7fsu>Change the capacity to update each monthly subscription price.</p>");
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\n        ");
        __builder.OpenElement(32, "div");
        __builder.AddAttribute(33, "class", "capacity-control");
        __builder.AddAttribute(34, "b-eadd4w7fsu");
        // The slider allows 50 to 5000 in steps of 50, but the property accepts 1 to 100000. A
        // value typed in the number box outside that range or off the step is still priced as
        // typed, even though the slider can only show a position inside its own range.
        __builder.OpenElement(35, "input");
        __builder.AddAttribute(36, "type", "range");
        __builder.AddAttribute(37, "min", "50");
        __builder.AddAttribute(38, "max", "5000");
        __builder.AddAttribute(39, "step", "50");
        __builder.AddAttribute(40, "aria-label", "Student registration capacity");
        __builder.AddAttribute(41, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                                                                                 StudentCapacity
        ));
        // The binder assigns through the StudentCapacity property, so its clamp applies. Because
        // this binds oninput, the page re-renders and every total updates while the slider is
        // being dragged.
        __builder.AddAttribute(42, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.Int32>(this, __value => StudentCapacity = __value, StudentCapacity));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(43, "b-eadd4w7fsu");
        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\n            ");
        __builder.OpenElement(45, "label");
        __builder.AddAttribute(46, "b-eadd4w7fsu");
        __builder.AddContent(47, "Students ");
        // The number box limits match the property's clamp. It binds onchange, so totals update
        // only when the edit is committed, and it parses with the invariant culture.
        __builder.OpenElement(48, "input");
        __builder.AddAttribute(49, "type", "number");
        __builder.AddAttribute(50, "min", "1");
        __builder.AddAttribute(51, "max", "100000");
        __builder.AddAttribute(52, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                                                                                         StudentCapacity
        , global::System.Globalization.CultureInfo.InvariantCulture));
        // Out-of-range entries are clamped by the setter, for example 250000 becomes 100000 and 0
        // becomes 1.
        __builder.AddAttribute(53, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.Int32>(this, __value => StudentCapacity = __value, StudentCapacity, global::System.Globalization.CultureInfo.InvariantCulture));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(54, "b-eadd4w7fsu");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    // The checks go in this order: loading stays true until the first OnAfterRenderAsync finishes;
    // a null catalog then means the request failed or returned nothing; an empty plan list gets
    // its own message; and only otherwise is the grid rendered.
    if (loading)
    {
        __builder.AddMarkupContent(55, "<section class=\"pricing-state\" b-eadd4w7fsu><span class=\"spinner-border spinner-border-sm\" aria-hidden=\"true\" b-eadd4w7fsu></span> Loading current packages and workflows...</section>");
    }
    else if (catalog is null)
    {
        __builder.AddMarkupContent(56, "<section class=\"pricing-state error\" b-eadd4w7fsu><i class=\"bi bi-exclamation-triangle\" b-eadd4w7fsu></i><strong b-eadd4w7fsu>Pricing is temporarily unavailable.</strong><span b-eadd4w7fsu>Please contact our sales team for a package quotation.</span></section>");
    }
    else if (catalog.Plans.Count == 0)
    {
        __builder.AddMarkupContent(57, "<section class=\"pricing-state error\" b-eadd4w7fsu><i class=\"bi bi-box-seam\" b-eadd4w7fsu></i><strong b-eadd4w7fsu>No public plans are ready.</strong><span b-eadd4w7fsu>Create packages named Core, Standard, and Premium in Package Catalog, then reload this page.</span></section>");
    }
    else
    {
        __builder.OpenElement(58, "section");
        __builder.AddAttribute(59, "class", "plan-grid");
        __builder.AddAttribute(60, "aria-label", "Subscription plans");
        __builder.AddAttribute(61, "b-eadd4w7fsu");
         foreach (var plan in catalog.Plans)
        {
            // A card is featured when either its code or its name matches case-insensitively.
            // Nothing limits this to one card, so any plan matching either test gets the badge and
            // the extra class.
            var featured = plan.PackageCode.Equals("STANDARD", StringComparison.OrdinalIgnoreCase) || plan.PackageName.Equals("Standard", StringComparison.OrdinalIgnoreCase);

        __builder.OpenElement(62, "article");
        // A non-featured card gets the class "plan-card " with a trailing space, because
        // concatenating null adds nothing.
        __builder.AddAttribute(63, "class", "plan-card " + (
                                  featured ? "featured" : null
        ));
        __builder.AddAttribute(64, "b-eadd4w7fsu");
        // Keying by SalePackageId keeps each card's elements tied to its plan when the list
        // changes between renders. Blazor throws if two sibling cards share a key, so the ids must
        // be unique within the catalog.
        __builder.SetKey(
                                            plan.SalePackageId
        );
             if (featured)
            {
            __builder.AddMarkupContent(65, "<span class=\"popular-badge\" b-eadd4w7fsu>Most popular</span>");
            }

        __builder.OpenElement(66, "header");
        __builder.AddAttribute(67, "b-eadd4w7fsu");
        __builder.OpenElement(68, "span");
        __builder.AddAttribute(69, "class", "plan-code");
        __builder.AddAttribute(70, "b-eadd4w7fsu");
        __builder.AddContent(71, 
                                  plan.PackageCode
        );
        __builder.CloseElement();
        __builder.AddMarkupContent(72, "\n                        ");
        __builder.OpenElement(73, "h2");
        __builder.AddAttribute(74, "b-eadd4w7fsu");
        __builder.AddContent(75, 
                        plan.PackageName
        );
        __builder.CloseElement();
        __builder.AddMarkupContent(76, "\n                        ");
        __builder.OpenElement(77, "p");
        __builder.AddAttribute(78, "b-eadd4w7fsu");
        // A null or whitespace description falls back to PlanSummary, for example "Core combines 6
        // selected BelbeTro workflow areas."
        __builder.AddContent(79, 
                       string.IsNullOrWhiteSpace(plan.Description) ? PlanSummary(plan) : plan.Description
        );
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(80, "\n                    ");
        __builder.OpenElement(81, "div");
        __builder.AddAttribute(82, "class", "unit-price");
        __builder.AddAttribute(83, "b-eadd4w7fsu");
        __builder.OpenElement(84, "strong");
        __builder.AddAttribute(85, "b-eadd4w7fsu");
        __builder.AddContent(86, "USD ");
        // This figure is the plan's own per-student USD field. The monthly USD total below is
        // instead derived from the PKR rate and the catalog's exchange rate, so it need not equal
        // this figure times the capacity.
        __builder.AddContent(87, 
                        plan.PriceUsdPerStudent.ToString("N2")
        );
        __builder.CloseElement();
        __builder.AddMarkupContent(88, "\n                        ");
        __builder.AddMarkupContent(89, "<span b-eadd4w7fsu>per registered student</span>\n                        ");
        __builder.OpenElement(90, "small");
        __builder.AddAttribute(91, "b-eadd4w7fsu");
        __builder.AddMarkupContent(92, "≈ PKR ");
        __builder.AddContent(93, 
                         plan.PricePkrPerStudent.ToString("N0")
        );
        __builder.AddContent(94, " per student");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(95, "\n                    ");
        __builder.OpenElement(96, "div");
        __builder.AddAttribute(97, "class", "estimate");
        __builder.AddAttribute(98, "b-eadd4w7fsu");
        __builder.AddMarkupContent(99, "<span b-eadd4w7fsu>Monthly total</span>\n                        ");
        __builder.OpenElement(100, "strong");
        __builder.AddAttribute(101, "b-eadd4w7fsu");
        __builder.AddContent(102, "USD ");
        // With a PKR rate of 120, a capacity of 500 and 280 PKR per USD, the total is 60000 / 280
        // = 214.2857, which TotalUsd rounds to 214.29.
        __builder.AddContent(103, 
                        TotalUsd(plan).ToString("N2")
        );
        __builder.CloseElement();
        __builder.AddMarkupContent(104, "\n                        ");
        __builder.OpenElement(105, "small");
        __builder.AddAttribute(106, "b-eadd4w7fsu");
        __builder.AddMarkupContent(107, "≈ PKR ");
        __builder.AddContent(108, 
                         TotalPkr(plan).ToString("N0")
        );
        __builder.AddContent(109, " for ");
        __builder.AddContent(110, 
                                                                  StudentCapacity.ToString("N0")
        );
        __builder.AddContent(111, " students");
        __builder.CloseElement();
        __builder.AddMarkupContent(112, "\n                        ");
        __builder.AddMarkupContent(113, "<em b-eadd4w7fsu>Per Month</em>");
        __builder.CloseElement();
        __builder.AddMarkupContent(114, "\n                    ");
        __builder.OpenElement(115, "button");
        __builder.AddAttribute(116, "type", "button");
        __builder.AddAttribute(117, "class", "subscribe-button");
        // The lambda captures the foreach variable, which is a fresh variable on each iteration,
        // so each button selects its own plan.
        __builder.AddAttribute(118, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SelectPlan(plan)));
        __builder.AddAttribute(119, "b-eadd4w7fsu");
        __builder.AddContent(120, "Subscribe to ");
        __builder.AddContent(121, 
                                                         plan.PackageName
        );
        __builder.AddMarkupContent(122, " <i class=\"bi bi-arrow-right\" b-eadd4w7fsu></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(123, "\n                    ");
        __builder.OpenElement(124, "div");
        __builder.AddAttribute(125, "class", "feature-list");
        __builder.AddAttribute(126, "b-eadd4w7fsu");
        __builder.OpenElement(127, "span");
        __builder.AddAttribute(128, "b-eadd4w7fsu");
        __builder.AddContent(129, 
                         plan.Features.Count
        );
        __builder.AddContent(130, " of ");
        // AllFeatures is a computed property that re-runs its LINQ query over the whole catalog on
        // each access, here and again in the loop below, for every card.
        __builder.AddContent(131, 
                                               AllFeatures.Count
        );
        __builder.AddContent(132, " workflow areas included");
        __builder.CloseElement();
             // Every card lists the same union of features in the same order, marking each one as
             // included or not, so the cards line up for comparison.
             foreach (var componentRow in AllFeatures)
            {
                // Inclusion is a case-insensitive match on ComponentKey against this plan's own
                // feature list.
                var included = IncludesFeature(plan, componentRow.ComponentKey);

        __builder.OpenElement(133, "details");
        __builder.AddAttribute(134, "class", 
                           included ? "included" : "not-included"
        );
        // The details element is rendered with the open attribute, so every feature description
        // starts expanded.
        __builder.AddAttribute(135, "open");
        __builder.AddAttribute(136, "b-eadd4w7fsu");
        __builder.OpenElement(137, "summary");
        __builder.AddAttribute(138, "b-eadd4w7fsu");
        __builder.OpenElement(139, "i");
        __builder.AddAttribute(140, "class", "bi " + (
                                              included ? "bi-check-circle-fill" : "bi-dash-circle"
        ));
        __builder.AddAttribute(141, "b-eadd4w7fsu");
        __builder.CloseElement();
        __builder.AddMarkupContent(142, "\n                                    ");
        __builder.OpenElement(143, "span");
        __builder.AddAttribute(144, "b-eadd4w7fsu");
        __builder.AddContent(145, 
                          componentRow.ComponentName
        );
        __builder.CloseElement();
        __builder.AddMarkupContent(146, "\n                                    ");
        __builder.OpenElement(147, "small");
        __builder.AddAttribute(148, "b-eadd4w7fsu");
        __builder.AddContent(149, 
                          included ? "Included" : "Not included"
        );
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(150, "\n                                ");
        __builder.OpenElement(151, "p");
        __builder.AddAttribute(152, "b-eadd4w7fsu");
        __builder.AddContent(153, 
                              componentRow.Description
        );
        __builder.CloseElement();
        __builder.CloseElement();
            }

        __builder.CloseElement();
        __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.OpenElement(154, "p");
        __builder.AddAttribute(155, "class", "currency-note");
        __builder.AddAttribute(156, "b-eadd4w7fsu");
        __builder.AddMarkupContent(157, "<i class=\"bi bi-info-circle\" b-eadd4w7fsu></i> ");
        __builder.AddContent(158, 
               catalog.CurrencyNote
        );
        __builder.CloseElement();
    }

    // The dialog sits over the page. Clicking the overlay or the close button calls CloseCheckout,
    // which does nothing while a checkout is in flight.
    if (selectedPlan is not null)
    {
        __builder.OpenElement(159, "div");
        __builder.AddAttribute(160, "class", "checkout-overlay");
        __builder.AddAttribute(161, "role", "presentation");
        __builder.AddAttribute(162, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                                        CloseCheckout
        ));
        __builder.AddAttribute(163, "b-eadd4w7fsu");
        __builder.OpenElement(164, "section");
        __builder.AddAttribute(165, "class", "checkout-dialog");
        __builder.AddAttribute(166, "role", "dialog");
        __builder.AddAttribute(167, "aria-modal", "true");
        __builder.AddAttribute(168, "aria-labelledby", "checkout-heading");
        // Stopping propagation here keeps clicks inside the dialog from reaching the overlay's
        // onclick, which would otherwise close the dialog on every click in the form.
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 169, "onclick", true);
        __builder.AddAttribute(170, "b-eadd4w7fsu");
        __builder.OpenElement(171, "button");
        __builder.AddAttribute(172, "type", "button");
        __builder.AddAttribute(173, "class", "checkout-close");
        __builder.AddAttribute(174, "title", "Close checkout");
        __builder.AddAttribute(175, "aria-label", "Close checkout");
        __builder.AddAttribute(176, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                    CloseCheckout
        ));
        __builder.AddAttribute(177, "b-eadd4w7fsu");
        __builder.AddMarkupContent(178, "<i class=\"bi bi-x-lg\" b-eadd4w7fsu></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(179, "\n                ");
        __builder.OpenElement(180, "div");
        __builder.AddAttribute(181, "class", "checkout-intro");
        __builder.AddAttribute(182, "b-eadd4w7fsu");
        __builder.AddMarkupContent(183, "<span class=\"eyebrow\" b-eadd4w7fsu>Monthly Checkout</span>\n                    ");
        __builder.OpenElement(184, "h2");
        __builder.AddAttribute(185, "id", "checkout-heading");
        __builder.AddAttribute(186, "b-eadd4w7fsu");
        __builder.AddContent(187, "Subscribe to ");
        __builder.AddContent(188, 
                                  selectedPlan.PackageName
        );
        __builder.CloseElement();
        __builder.AddMarkupContent(189, "\n                    ");
        __builder.AddMarkupContent(190, "<p b-eadd4w7fsu>Continue to Stripe’s secure hosted checkout. After confirmed payment, your customer and package assignment are prepared for protected license issuance.</p>\n                    ");
        __builder.OpenElement(191, "div");
        __builder.AddAttribute(192, "class", "order-total");
        __builder.AddAttribute(193, "b-eadd4w7fsu");
        __builder.OpenElement(194, "span");
        __builder.AddAttribute(195, "b-eadd4w7fsu");
        __builder.AddContent(196, 
                        StudentCapacity.ToString("N0")
        );
        __builder.AddMarkupContent(197, " students · per month");
        __builder.CloseElement();
        __builder.AddMarkupContent(198, "\n                        ");
        __builder.OpenElement(199, "strong");
        __builder.AddAttribute(200, "b-eadd4w7fsu");
        __builder.AddContent(201, "USD ");
        // The order total uses the same TotalUsd and TotalPkr as the cards, with the current
        // capacity. The capacity controls stay bound behind the dialog, so the total shown is
        // always the one that gets submitted.
        __builder.AddContent(202, 
                        TotalUsd(selectedPlan).ToString("N2")
        );
        __builder.CloseElement();
        __builder.AddMarkupContent(203, "\n                        ");
        __builder.OpenElement(204, "small");
        __builder.AddAttribute(205, "b-eadd4w7fsu");
        __builder.AddContent(206, "Approximately PKR ");
        __builder.AddContent(207, 
                                                  TotalPkr(selectedPlan).ToString("N0")
        );
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(208, "\n                ");
        __builder.OpenElement(209, "div");
        __builder.AddAttribute(210, "class", "checkout-form");
        __builder.AddAttribute(211, "b-eadd4w7fsu");
        __builder.OpenElement(212, "label");
        __builder.AddAttribute(213, "b-eadd4w7fsu");
        __builder.AddContent(214, "School or college name");
        __builder.OpenElement(215, "input");
        __builder.AddAttribute(216, "placeholder", "Institution name");
        __builder.AddAttribute(217, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                                                            schoolName
        ));
        // The contact fields bind oninput, so CanOrder is re-evaluated as the visitor types and
        // the validation note below disappears once all four fields are non-blank.
        __builder.AddAttribute(218, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String?>(this, __value => schoolName = __value, schoolName));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(219, "b-eadd4w7fsu");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(220, "\n                    ");
        __builder.OpenElement(221, "label");
        __builder.AddAttribute(222, "b-eadd4w7fsu");
        __builder.AddContent(223, "Contact person");
        __builder.OpenElement(224, "input");
        __builder.AddAttribute(225, "placeholder", "Full name");
        __builder.AddAttribute(226, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                                                          contactName
        ));
        __builder.AddAttribute(227, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String?>(this, __value => contactName = __value, contactName));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(228, "b-eadd4w7fsu");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(229, "\n                    ");
        __builder.OpenElement(230, "label");
        __builder.AddAttribute(231, "b-eadd4w7fsu");
        __builder.AddContent(232, "Email address");
        __builder.OpenElement(233, "input");
        __builder.AddAttribute(234, "type", "email");
        __builder.AddAttribute(235, "placeholder", "name@school.edu.pk");
        __builder.AddAttribute(236, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                                                                            email
        ));
        __builder.AddAttribute(237, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String?>(this, __value => email = __value, email));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(238, "b-eadd4w7fsu");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(239, "\n                    ");
        __builder.OpenElement(240, "label");
        __builder.AddAttribute(241, "b-eadd4w7fsu");
        __builder.AddContent(242, "Phone / WhatsApp");
        __builder.OpenElement(243, "input");
        __builder.AddAttribute(244, "type", "tel");
        __builder.AddAttribute(245, "placeholder", "+92...");
        __builder.AddAttribute(246, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                                                                  phone
        ));
        __builder.AddAttribute(247, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String?>(this, __value => phone = __value, phone));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(248, "b-eadd4w7fsu");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(249, "\n                    ");
        __builder.OpenElement(250, "div");
        __builder.AddAttribute(251, "class", "checkout-actions");
        __builder.AddAttribute(252, "b-eadd4w7fsu");
        __builder.OpenElement(253, "button");
        __builder.AddAttribute(254, "type", "button");
        __builder.AddAttribute(255, "class", "checkout-primary");
        // Disabled while busy, so the pay button cannot start a second request.
        // StartStripeCheckoutAsync also checks the flag itself.
        __builder.AddAttribute(256, "disabled", 
                                         checkoutBusy
        );
        __builder.AddAttribute(257, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                             StartStripeCheckoutAsync
        ));
        __builder.AddAttribute(258, "b-eadd4w7fsu");
                         if (checkoutBusy)
                        {
        __builder.AddMarkupContent(259, "<span class=\"spinner-border spinner-border-sm\" aria-hidden=\"true\" b-eadd4w7fsu></span>");
                        }

        __builder.AddMarkupContent(260, "<i class=\"bi bi-lock-fill\" b-eadd4w7fsu></i> ");
        __builder.AddContent(261, 
                             checkoutBusy ? "Opening Stripe..." : "Pay securely with Stripe"
        );
        __builder.CloseElement();
        __builder.CloseElement();
                     // This note depends only on CanOrder and can appear alongside checkoutError.
                     // When validation fails at submit, both messages are shown.
                     if (!CanOrder)
                    {
        __builder.AddMarkupContent(262, "<small class=\"validation-note\" b-eadd4w7fsu>Enter the school name, contact person, email, and phone, then press Pay.</small>");
                    }

                     if (!string.IsNullOrWhiteSpace(checkoutError))
                    {
        __builder.OpenElement(263, "small");
        __builder.AddAttribute(264, "class", "validation-note");
        __builder.AddAttribute(265, "b-eadd4w7fsu");
        __builder.AddContent(266, 
                                                       checkoutError
        );
        __builder.CloseElement();
                    }

        __builder.AddMarkupContent(267, "<small class=\"payment-note\" b-eadd4w7fsu><i class=\"bi bi-shield-check\" b-eadd4w7fsu></i> AlviMex never receives or stores your card details. Stripe handles payment, the purchase invoice, and supported tax calculations.</small>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

        __builder.AddMarkupContent(268, "<section class=\"pricing-faq\" b-eadd4w7fsu><div b-eadd4w7fsu><span class=\"eyebrow\" b-eadd4w7fsu>Buying guidance</span><h2 b-eadd4w7fsu>What happens after you subscribe?</h2></div>\n        <div class=\"faq-grid\" b-eadd4w7fsu><article b-eadd4w7fsu><i class=\"bi bi-1-circle\" b-eadd4w7fsu></i><h3 b-eadd4w7fsu>Choose capacity</h3><p b-eadd4w7fsu>Select the package workflows and registered-student capacity your school needs.</p></article>\n            <article b-eadd4w7fsu><i class=\"bi bi-2-circle\" b-eadd4w7fsu></i><h3 b-eadd4w7fsu>Pay securely</h3><p b-eadd4w7fsu>Stripe Checkout collects the monthly payment and creates your USD purchase invoice.</p></article>\n            <article b-eadd4w7fsu><i class=\"bi bi-3-circle\" b-eadd4w7fsu></i><h3 b-eadd4w7fsu>Prepare your license</h3><p b-eadd4w7fsu>A verified Stripe webhook records payment and assigns your package. Signed license issuance remains protected.</p></article></div></section>\n\n    ");
        __builder.OpenElement(269, "div");
        __builder.AddAttribute(270, "class", "pricing-longform-wrap");
        __builder.AddAttribute(271, "b-eadd4w7fsu");
        __builder.OpenComponent<BelbeTro.Web.Client.Components.PublicLongform>(272);
        __builder.AddComponentParameter(273, "Mode", "pricing");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

       /// <summary>
       /// Used only to leave the app for the checkout URL returned by the API.
       /// </summary>
       [Microsoft.AspNetCore.Components.Inject()] private Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject()] private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Starts true so the first render, and any prerendered output, shows the spinner instead of
    /// the "unavailable" message.
    /// </summary>
    bool loading = true;
    /// <summary>
    /// Backing field for StudentCapacity. Every write goes through the property so the clamp holds.
    /// The page opens priced for 500 students.
    /// </summary>
    int studentCapacity = 500;

    int StudentCapacity
    {
        get => studentCapacity;
        // Clamps into 1 to 100000 inclusive, for example 0 becomes 1, 120000 becomes 100000, and
        // 750 is kept as is.
        set => studentCapacity = Math.Clamp(value, 1, 100000);
    }

    /// <summary>
    /// The contact fields start as empty strings, so the dialog's first render shows empty inputs
    /// and CanOrder is false.
    /// </summary>
    string schoolName = "", contactName = "", email = "", phone = "";

    /// <summary>
    /// Only checks that each field is non-blank. Email and phone format are not checked here beyond
    /// what the browser applies to the email and tel input types.
    /// </summary>
    bool CanOrder => !string.IsNullOrWhiteSpace(schoolName)
        && !string.IsNullOrWhiteSpace(contactName)
        && !string.IsNullOrWhiteSpace(email)
        && !string.IsNullOrWhiteSpace(phone);

    /// <summary>
    /// Runs the fetch after the first render only. OnAfterRenderAsync is not called during
    /// prerendering, so the request happens once the component is interactive.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        try
        {
            // Only HttpRequestException is caught. Any other exception propagates, but the finally
            // block still clears loading and asks for a re-render.
            catalog = await ApiClient.GetPublicPricingAsync();
        }
        catch (HttpRequestException)
        {
            catalog = null;
        }
        finally
        {
            loading = false;
            // The end of OnAfterRenderAsync does not trigger a render on its own, so without this
            // call the spinner would stay until some other event re-rendered the page.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Per-student PKR rate times capacity, for example 120 × 500 = 60000. With decimal arithmetic,
    /// this product is exact.
    /// </summary>
    decimal TotalPkr(PublicPricingPlanResponse plan) => plan.PricePkrPerStudent * StudentCapacity;

    decimal TotalUsd(PublicPricingPlanResponse plan)
    {
        // Without a catalog there is no exchange rate, so the USD total is 0.
        if (catalog is null)
        {
            return 0m;
        }

        // Converts the PKR total to USD and rounds to cents with midpoints away from zero, for
        // example 214.285 becomes 214.29. A PkrPerUsd of zero would throw DivideByZeroException.
        return Math.Round(TotalPkr(plan) / catalog.PkrPerUsd, 2, MidpointRounding.AwayFromZero);
    }

    static string PlanSummary(PublicPricingPlanResponse plan) =>
        $"{plan.PackageName} combines {plan.Features.Count} selected BelbeTro workflow areas.";

    /// <summary>
    /// Flattens every plan's features and groups them by ComponentKey, ignoring case. Groups keep
    /// first-appearance order and each keeps its first entry, so the name and description shown
    /// come from the earliest plan that lists the key. Without a catalog, the result is an empty
    /// array.
    /// </summary>
    IReadOnlyList<PublicPricingFeatureResponse> AllFeatures =>
        catalog?.Plans.SelectMany(plan => plan.Features).GroupBy(feature => feature.ComponentKey, StringComparer.OrdinalIgnoreCase).Select(group => group.First()).ToArray()
        ?? [];

    static bool IncludesFeature(PublicPricingPlanResponse plan, string componentKey) =>
        plan.Features.Any(feature => feature.ComponentKey.Equals(componentKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Only swaps the plan and clears the old error. The entered contact details persist, so
    /// switching plans or reopening the dialog keeps what was typed.
    /// </summary>
    void SelectPlan(PublicPricingPlanResponse plan)
    {
        selectedPlan = plan;
        checkoutError = null;
    }

    /// <summary>
    /// Ignored while a request is in flight, so the dialog and the plan it submitted stay on screen
    /// until the result arrives.
    /// </summary>
    void CloseCheckout()
    {
        if (checkoutBusy)
        {
            return;
        }

        selectedPlan = null;
        checkoutError = null;
    }

    /// <summary>
    /// The order of steps is: guards, field validation, set busy and clear the error, send the
    /// request with trimmed fields, then either show an error or navigate away. Because the handler
    /// is an event callback, the page re-renders at the first await, which shows the spinner and
    /// disabled button before the response arrives.
    /// </summary>
    async Task StartStripeCheckoutAsync()
    {
        if (selectedPlan is null || checkoutBusy)
        {
            return;
        }

        if (!CanOrder)
        {
            // Validation failure returns before checkoutBusy is set, so no request is sent and the
            // button stays enabled.
            checkoutError = "Enter the school name, contact person, email, and phone to continue to Stripe Checkout.";
            return;
        }

        checkoutBusy = true;
        checkoutError = null;

        try
        {
            // The API returns a tuple. A null response means the checkout could not be created,
            // and error then carries an optional message.
            var (response, error) = await ApiClient.CreateStripeCheckoutAsync(new CreateStripeCheckoutRequest(
                selectedPlan.SalePackageId,
                StudentCapacity,
                schoolName.Trim(),
                contactName.Trim(),
                email.Trim(),
                phone.Trim()));

            if (response is null)
            {
                // Falls back to a generic message when the API gave a null error text.
                checkoutError = error ?? "Stripe Checkout could not be started.";
                return;
            }

            // forceLoad makes the browser load the URL as a full page instead of routing it inside
            // the app.
            Navigation.NavigateTo(response.CheckoutUrl, forceLoad: true);
        }
        catch (HttpRequestException)
        {
            // Only transport failures are turned into this message. Other exception types
            // propagate to the caller.
            checkoutError = "The payment service is temporarily unavailable. Please try again.";
        }
        finally
        {
            // Runs on every exit path, including the early return after an error response, so the
            // button becomes usable again.
            checkoutBusy = false;
        }
    }
}
