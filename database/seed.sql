-- BelbeTro reference rows the program reads but never writes: the standard roles and the
-- permission keys named by the authorization policies and the role permission baseline, and the
-- licensing component catalogue with the API routes each component licenses.
-- No user, password or licence key is seeded. Run after schema.sql. Safe to run again.

MERGE security.AppRole AS target
USING (VALUES
    (N'SuperAdmin'),
    (N'Admin'),
    (N'Accountant'),
    (N'Teacher'),
    (N'Principal'),
    (N'Examiner'),
    (N'Parent'),
    (N'Student'),
    (N'HR'),
    (N'Store'),
    (N'Shop')
) AS source (RoleName)
ON target.RoleName = source.RoleName
WHEN NOT MATCHED THEN INSERT (RoleName, IsSystemRole) VALUES (source.RoleName, 1);
GO

MERGE security.Permission AS target
USING (VALUES
    (N'Academics.Exam.Edit', N'Academics'),
    (N'Academics.Exam.View', N'Academics'),
    (N'Academics.Material.Create', N'Academics'),
    (N'Academics.Material.ManageAll', N'Academics'),
    (N'Academics.Material.Publish', N'Academics'),
    (N'Academics.Material.View', N'Academics'),
    (N'Academics.OnlineAssessment.Moderate', N'Academics'),
    (N'Academics.OnlineAssessment.Publish', N'Academics'),
    (N'Administration.Security.IdentitySetup.Manage', N'Administration'),
    (N'Administration.Security.IdentitySetup.View', N'Administration'),
    (N'Admissions.Edit', N'Admissions'),
    (N'Admissions.View', N'Admissions'),
    (N'Attendance.Mark', N'Attendance'),
    (N'Attendance.View', N'Attendance'),
    (N'Communication.Alert.Manage', N'Communication'),
    (N'Communication.Alert.View', N'Communication'),
    (N'Communication.Assignment.Create', N'Communication'),
    (N'Communication.Assignment.Grade', N'Communication'),
    (N'Communication.Assignment.ManageAll', N'Communication'),
    (N'Communication.Assignment.View', N'Communication'),
    (N'Communication.Broadcast.Approve', N'Communication'),
    (N'Communication.Broadcast.Cancel', N'Communication'),
    (N'Communication.Broadcast.Create', N'Communication'),
    (N'Communication.Broadcast.Export', N'Communication'),
    (N'Communication.Broadcast.Send', N'Communication'),
    (N'Communication.Broadcast.View', N'Communication'),
    (N'Communication.Broadcast.ViewDelivery', N'Communication'),
    (N'Communication.Calendar.View', N'Communication'),
    (N'Communication.Dashboard.View', N'Communication'),
    (N'Communication.Delivery.View', N'Communication'),
    (N'Communication.Message.Escalate', N'Communication'),
    (N'Communication.Message.Moderate', N'Communication'),
    (N'Communication.Message.Use', N'Communication'),
    (N'Communication.Notice.Acknowledge', N'Communication'),
    (N'Communication.Notice.Approve', N'Communication'),
    (N'Communication.Notice.Create', N'Communication'),
    (N'Communication.Notice.ManageAll', N'Communication'),
    (N'Communication.Notice.View', N'Communication'),
    (N'Communication.PrincipalOversight.View', N'Communication'),
    (N'Communication.Settings.Manage', N'Communication'),
    (N'Communication.Template.Approve', N'Communication'),
    (N'Communication.Template.Manage', N'Communication'),
    (N'Communication.Template.View', N'Communication'),
    (N'Finance.Accounting.Manage', N'Finance'),
    (N'Finance.Accounting.View', N'Finance'),
    (N'Finance.Approval.Central', N'Finance'),
    (N'Finance.Approval.Decide', N'Finance'),
    (N'Finance.ApprovalPolicy.Manage', N'Finance'),
    (N'Finance.ApprovalPolicy.View', N'Finance'),
    (N'Finance.BankReconciliation.Manage', N'Finance'),
    (N'Finance.Concession.Manage', N'Finance'),
    (N'Finance.Expense.Manage', N'Finance'),
    (N'Finance.Invoice.BadDebt', N'Finance'),
    (N'Finance.Invoice.Create', N'Finance'),
    (N'Finance.Invoice.View', N'Finance'),
    (N'Finance.Journal.Reverse', N'Finance'),
    (N'Finance.Payment.Receive', N'Finance'),
    (N'Finance.Payroll.Approve', N'Finance'),
    (N'Finance.Payroll.Process', N'Finance'),
    (N'Finance.Payroll.Setup', N'Finance'),
    (N'Finance.Payroll.View', N'Finance'),
    (N'Finance.Period.Manage', N'Finance'),
    (N'Finance.Period.View', N'Finance'),
    (N'Finance.PostingProfile.Manage', N'Finance'),
    (N'Finance.Procurement.Approve', N'Finance'),
    (N'Finance.Procurement.View', N'Finance'),
    (N'Finance.Reporting.View', N'Finance'),
    (N'Inventory.Edit', N'Inventory'),
    (N'Inventory.View', N'Inventory'),
    (N'Leave.Admin', N'Leave'),
    (N'Leave.ReviewHod', N'Leave'),
    (N'Leave.ReviewHr', N'Leave'),
    (N'Leave.ReviewPrincipal', N'Leave'),
    (N'Leave.ReviewTeacher', N'Leave'),
    (N'Leave.Submit', N'Leave'),
    (N'Leave.ViewDepartment', N'Leave'),
    (N'Leave.ViewOwn', N'Leave'),
    (N'Purchase.Manage', N'Purchase'),
    (N'Purchase.Receive', N'Purchase'),
    (N'Purchase.View', N'Purchase'),
    (N'Shop.Sell', N'Shop'),
    (N'Shop.View', N'Shop'),
    (N'Store.Manage', N'Store'),
    (N'Store.View', N'Store'),
    (N'Students.View', N'Students')
) AS source (PermissionKey, ModuleName)
ON target.PermissionKey = source.PermissionKey
WHEN NOT MATCHED THEN INSERT (PermissionKey, ModuleName) VALUES (source.PermissionKey, source.ModuleName);
GO

MERGE admin.LicenseComponent AS target
USING (VALUES
    (N'CORE', N'Core platform', 1, 10),
    (N'MASTER_DATA', N'Master data', 1, 20),
    (N'ADMISSIONS', N'Admissions', 0, 30),
    (N'ATTENDANCE', N'Attendance', 0, 40),
    (N'LEAVE', N'Leave', 0, 50),
    (N'DOCUMENTS', N'Documents', 0, 60),
    (N'EXAMS', N'Exams', 0, 70),
    (N'TIMETABLE', N'Timetable', 0, 80),
    (N'LESSON_PLANNER', N'Lesson planner', 0, 90),
    (N'ONLINE_ASSESSMENT', N'Online assessment', 0, 100),
    (N'ASSESSMENT_INTELLIGENCE', N'Assessment intelligence', 0, 110),
    (N'STUDY_MATERIALS', N'Study materials', 0, 120),
    (N'FEES', N'Fees', 0, 130),
    (N'ACCOUNTING', N'Accounting', 0, 140),
    (N'EXPENSES', N'Expenses', 0, 150),
    (N'PAYROLL', N'Payroll', 0, 160),
    (N'PARENT_ENGAGEMENT', N'Parent engagement', 0, 170),
    (N'NOTICES', N'Notices', 0, 180),
    (N'COMMUNICATION', N'Communication', 0, 190),
    (N'SHOP', N'Shop', 0, 200),
    (N'STORE', N'Store', 0, 210),
    (N'PURCHASE', N'Purchase', 0, 220)
) AS source (ComponentKey, ComponentName, IsCore, SortOrder)
ON target.ComponentKey = source.ComponentKey
WHEN NOT MATCHED THEN INSERT (ComponentKey, ComponentName, IsCore, SortOrder) VALUES (source.ComponentKey, source.ComponentName, source.IsCore, source.SortOrder);
GO

INSERT INTO admin.LicenseComponentRoute (ComponentID, RoutePrefix)
SELECT component.ComponentID, source.RoutePrefix
FROM (VALUES
    (N'MASTER_DATA', N'/master-data'),
    (N'ADMISSIONS', N'/admissions'),
    (N'ADMISSIONS', N'/student-admin'),
    (N'ATTENDANCE', N'/attendance'),
    (N'LEAVE', N'/leave'),
    (N'LEAVE', N'/communication-admin/leave-requests'),
    (N'LEAVE', N'/communication-admin/leave-types'),
    (N'LEAVE', N'/communication-admin/staff-leave-entitlements'),
    (N'DOCUMENTS', N'/school-documents'),
    (N'DOCUMENTS', N'/identity-cards'),
    (N'EXAMS', N'/exams'),
    (N'EXAMS', N'/academics'),
    (N'TIMETABLE', N'/timetables'),
    (N'LESSON_PLANNER', N'/lesson-plans'),
    (N'ONLINE_ASSESSMENT', N'/online-assessments'),
    (N'ASSESSMENT_INTELLIGENCE', N'/online-assessments/intelligence'),
    (N'ASSESSMENT_INTELLIGENCE', N'/online-assessments/analytics'),
    (N'STUDY_MATERIALS', N'/study-materials'),
    (N'FEES', N'/finance'),
    (N'ACCOUNTING', N'/finance/accounting'),
    (N'ACCOUNTING', N'/finance/accounting-periods'),
    (N'ACCOUNTING', N'/finance/accounts'),
    (N'ACCOUNTING', N'/finance/journals'),
    (N'ACCOUNTING', N'/finance/trial-balance'),
    (N'ACCOUNTING', N'/finance/posting-profiles'),
    (N'EXPENSES', N'/finance/expenses'),
    (N'EXPENSES', N'/finance/expense-categories'),
    (N'EXPENSES', N'/finance/expense-requests'),
    (N'PAYROLL', N'/finance/payroll'),
    (N'PARENT_ENGAGEMENT', N'/parent-engagement'),
    (N'NOTICES', N'/notices'),
    (N'COMMUNICATION', N'/communication'),
    (N'COMMUNICATION', N'/communication-admin'),
    (N'SHOP', N'/shop-management'),
    (N'STORE', N'/store-management'),
    (N'STORE', N'/inventory'),
    (N'PURCHASE', N'/purchase-management')
) AS source (ComponentKey, RoutePrefix)
INNER JOIN admin.LicenseComponent component ON component.ComponentKey = source.ComponentKey
WHERE NOT EXISTS (SELECT 1 FROM admin.LicenseComponentRoute route WHERE route.ComponentID = component.ComponentID AND route.RoutePrefix = source.RoutePrefix);
GO
