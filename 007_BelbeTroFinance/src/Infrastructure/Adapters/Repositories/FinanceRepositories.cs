/*
 * Dapper repositories that write and read fee structures, fee invoices, payment allocations and
 * student fee accounts in the finance schema, using PostgreSQL syntax (RETURNING, :: casts). Every
 * method opens its own connection from the injected factory and disposes it before returning, so
 * calls share nothing but the factory. Every statement stamps or filters rows by tenant id. Create
 * methods insert one row and return the key produced by RETURNING, while reads map aliased columns
 * onto summary DTOs by name. Get-by-id methods forward to a private QuerySingle whose result is
 * the not-found value when no row matches.
 */
using Dapper;
using BelbeTro.Finance.Application.Ports.Repositories;
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Infrastructure.Adapters.Repositories;

/// <summary>
/// Contract for fee structure storage; the tenant comes after the request when creating but first
/// when reading, so argument order differs between create and read.
/// </summary>
public interface IFeeStructureRepository
{
    Task<long> CreateAsync(CreateFeeStructureRequest request, long tenantId, CancellationToken cancellationToken);
    Task<FeeStructureSummaryDto?> GetByIdAsync(long tenantId, long feeStructureId, CancellationToken cancellationToken);
    Task<IReadOnlyList<FeeStructureSummaryDto>> ListAsync(long tenantId, CancellationToken cancellationToken);
}

/// <summary>
/// Contract for invoice storage, with the same argument order as the fee structure contract:
/// request then tenant on create, tenant then id on reads.
/// </summary>
public interface IFeeInvoiceRepository
{
    Task<long> CreateAsync(CreateFeeInvoiceRequest request, long tenantId, CancellationToken cancellationToken);
    Task<FeeInvoiceSummaryDto?> GetByIdAsync(long tenantId, long invoiceId, CancellationToken cancellationToken);
    Task<IReadOnlyList<FeeInvoiceSummaryDto>> ListAsync(long tenantId, CancellationToken cancellationToken);
}

public interface IFeePaymentAllocationRepository
{
    /// <summary>
    /// The payment id is its own argument rather than part of the request, and is written onto the
    /// allocation row together with the request's invoice, line and amount.
    /// </summary>
    Task<long> CreateAsync(CreateFeePaymentAllocationRequest request, long paymentId, long tenantId, CancellationToken cancellationToken);
    Task<IReadOnlyList<FeePaymentAllocationSummaryDto>> ListByInvoiceAsync(long tenantId, long invoiceId, CancellationToken cancellationToken);
}

/// <summary>
/// Contract for per-student, per-academic-year fee account storage, with the same argument order as
/// the other contracts.
/// </summary>
public interface IStudentFeeAccountRepository
{
    Task<long> CreateAsync(CreateStudentFeeAccountRequest request, long tenantId, CancellationToken cancellationToken);
    Task<StudentFeeAccountSummaryDto?> GetByIdAsync(long tenantId, long studentFeeAccountId, CancellationToken cancellationToken);
    Task<IReadOnlyList<StudentFeeAccountSummaryDto>> ListAsync(long tenantId, CancellationToken cancellationToken);
}

public sealed class FeeStructureRepository(IDbConnectionFactory dbConnectionFactory) : IFeeStructureRepository
{
    /// <summary>
    /// Source of open connections; each method asks it for a new one and owns that connection only
    /// for the method's duration.
    /// </summary>
    private readonly IDbConnectionFactory _dbConnectionFactory = dbConnectionFactory;

    public async Task<long> CreateAsync(CreateFeeStructureRequest request, long tenantId, CancellationToken cancellationToken)
    {
        // await using disposes the connection when the method leaves, including when the insert
        // throws or the token is cancelled.
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // RETURNING hands back the generated fee_structure_id as a single value, which
        // ExecuteScalarAsync reads as the method's result.
        const string sql = """
            INSERT INTO finance.fee_structures
            (tenant_id, academic_year_id, campus_id, grade_level_id, section_id, route_id, fee_head_code, fee_head_name, category, amount, frequency, effective_from, effective_to, is_active)
            VALUES
            (@TenantId, @AcademicYearId, @CampusId, @GradeLevelId, @SectionId, @RouteId, @FeeHeadCode, @FeeHeadName, @Category, @Amount, @Frequency, @EffectiveFrom, @EffectiveTo, @IsActive)
            RETURNING fee_structure_id;
            """;

        // Dapper binds parameters by property name, so each anonymous property must match an @
        // placeholder; a null SectionId, RouteId or EffectiveTo is sent as SQL NULL, and TenantId
        // comes from the method argument.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            TenantId = tenantId,
            request.AcademicYearId,
            request.CampusId,
            request.GradeLevelId,
            request.SectionId,
            request.RouteId,
            request.FeeHeadCode,
            request.FeeHeadName,
            request.Category,
            request.Amount,
            request.Frequency,
            request.EffectiveFrom,
            request.EffectiveTo,
            request.IsActive
        }, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Forwards to QuerySingle; the result is the not-found value when no fee structure has that id
    /// within the given tenant.
    /// </summary>
    public Task<FeeStructureSummaryDto?> GetByIdAsync(long tenantId, long feeStructureId, CancellationToken cancellationToken) =>
        QuerySingle(tenantId, feeStructureId, cancellationToken);

    public async Task<IReadOnlyList<FeeStructureSummaryDto>> ListAsync(long tenantId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // Rows are sorted by fee_head_name even though the name is not selected; neither the name
        // nor the effective dates are returned in this summary.
        const string sql = """
            SELECT
                fee_structure_id AS FeeStructureId,
                academic_year_id AS AcademicYearId,
                campus_id AS CampusId,
                grade_level_id AS GradeLevelId,
                section_id AS SectionId,
                route_id AS RouteId,
                fee_head_code AS FeeHeadCode,
                category AS Category,
                amount AS Amount,
                frequency AS Frequency,
                is_active AS IsActive
            FROM finance.fee_structures
            WHERE tenant_id = @TenantId
            ORDER BY fee_head_name;
            """;

        var items = await connection.QueryAsync<FeeStructureSummaryDto>(new CommandDefinition(sql, new { TenantId = tenantId }, cancellationToken: cancellationToken));
        // Copies the rows into an array so the result is an IReadOnlyList; a tenant with no rows
        // gets an empty array, not null.
        return items.ToArray();
    }

    /// <summary>
    /// Filtering on tenant as well as id means an id belonging to another tenant reads as missing
    /// rather than returning that tenant's row.
    /// </summary>
    private async Task<FeeStructureSummaryDto?> QuerySingle(long tenantId, long feeStructureId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        const string sql = """
            SELECT
                fee_structure_id AS FeeStructureId,
                academic_year_id AS AcademicYearId,
                campus_id AS CampusId,
                grade_level_id AS GradeLevelId,
                section_id AS SectionId,
                route_id AS RouteId,
                fee_head_code AS FeeHeadCode,
                category AS Category,
                amount AS Amount,
                frequency AS Frequency,
                is_active AS IsActive
            FROM finance.fee_structures
            WHERE tenant_id = @TenantId AND fee_structure_id = @FeeStructureId;
            """;

        // Returns the default when no row matches, which GetByIdAsync passes back as its not-found
        // result.
        return await connection.QueryFirstOrDefaultAsync<FeeStructureSummaryDto>(new CommandDefinition(sql, new { TenantId = tenantId, FeeStructureId = feeStructureId }, cancellationToken: cancellationToken));
    }
}

public sealed class FeeInvoiceRepository(IDbConnectionFactory dbConnectionFactory) : IFeeInvoiceRepository
{
    private readonly IDbConnectionFactory _dbConnectionFactory = dbConnectionFactory;

    /// <summary>
    /// Every new invoice starts as 'draft' with paid_amount 0 and balance_amount equal to
    /// total_amount, and created_by and updated_by fixed at 0; a TotalAmount of 1500 stores total
    /// 1500, paid 0, balance 1500.
    /// </summary>
    public async Task<long> CreateAsync(CreateFeeInvoiceRequest request, long tenantId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        const string sql = """
            INSERT INTO finance.fee_invoices
            (tenant_id, student_id, invoice_month, invoice_status, total_amount, paid_amount, balance_amount, created_by, updated_by)
            VALUES
            (@TenantId, @StudentId, @InvoiceMonth, 'draft', @TotalAmount, 0, @TotalAmount, 0, 0)
            RETURNING invoice_id;
            """;

        // @TotalAmount appears twice in the SQL but is bound once here, so total_amount and
        // balance_amount start identical.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            TenantId = tenantId,
            request.StudentId,
            request.InvoiceMonth,
            request.TotalAmount
        }, cancellationToken: cancellationToken));
    }

    public Task<FeeInvoiceSummaryDto?> GetByIdAsync(long tenantId, long invoiceId, CancellationToken cancellationToken) =>
        QuerySingle(tenantId, invoiceId, cancellationToken);

    public async Task<IReadOnlyList<FeeInvoiceSummaryDto>> ListAsync(long tenantId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // invoice_status is cast to text so it arrives as a plain string rather than in the
        // column's own type; results run from the latest invoice_month down, with the higher
        // invoice_id first inside one month.
        const string sql = """
            SELECT
                invoice_id AS InvoiceId,
                student_id AS StudentId,
                invoice_month AS InvoiceMonth,
                invoice_status::text AS InvoiceStatus,
                total_amount AS TotalAmount,
                paid_amount AS PaidAmount,
                balance_amount AS BalanceAmount,
                campus_id AS CampusId,
                section_id AS SectionId
            FROM finance.fee_invoices
            WHERE tenant_id = @TenantId
            ORDER BY invoice_month DESC, invoice_id DESC;
            """;

        var items = await connection.QueryAsync<FeeInvoiceSummaryDto>(new CommandDefinition(sql, new { TenantId = tenantId }, cancellationToken: cancellationToken));
        return items.ToArray();
    }

    /// <summary>
    /// Same column list and text cast as ListAsync, narrowed to one invoice of the tenant; the two
    /// selects must be kept in step when columns change.
    /// </summary>
    private async Task<FeeInvoiceSummaryDto?> QuerySingle(long tenantId, long invoiceId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        const string sql = """
            SELECT
                invoice_id AS InvoiceId,
                student_id AS StudentId,
                invoice_month AS InvoiceMonth,
                invoice_status::text AS InvoiceStatus,
                total_amount AS TotalAmount,
                paid_amount AS PaidAmount,
                balance_amount AS BalanceAmount,
                campus_id AS CampusId,
                section_id AS SectionId
            FROM finance.fee_invoices
            WHERE tenant_id = @TenantId AND invoice_id = @InvoiceId;
            """;

        // Gives the default when the invoice is absent or belongs to another tenant.
        return await connection.QueryFirstOrDefaultAsync<FeeInvoiceSummaryDto>(new CommandDefinition(sql, new { TenantId = tenantId, InvoiceId = invoiceId }, cancellationToken: cancellationToken));
    }
}

public sealed class FeePaymentAllocationRepository(IDbConnectionFactory dbConnectionFactory) : IFeePaymentAllocationRepository
{
    private readonly IDbConnectionFactory _dbConnectionFactory = dbConnectionFactory;

    /// <summary>
    /// Inserts one allocation row linking the given payment to the request's invoice and optional
    /// invoice line; created_by and updated_by are 0, and created_at is not supplied, so it takes
    /// the table's own value.
    /// </summary>
    public async Task<long> CreateAsync(CreateFeePaymentAllocationRequest request, long paymentId, long tenantId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        const string sql = """
            INSERT INTO finance.fee_payment_allocations
            (tenant_id, payment_id, invoice_id, invoice_line_id, amount_applied, created_by, updated_by)
            VALUES
            (@TenantId, @PaymentId, @InvoiceId, @InvoiceLineId, @AmountApplied, 0, 0)
            RETURNING allocation_id;
            """;

        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            TenantId = tenantId,
            PaymentId = paymentId,
            request.InvoiceId,
            request.InvoiceLineId,
            request.AmountApplied
        }, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Lists one invoice's allocations, newest created_at first with ties broken by higher
    /// allocation_id; created_at is exposed as AllocatedAt.
    /// </summary>
    public async Task<IReadOnlyList<FeePaymentAllocationSummaryDto>> ListByInvoiceAsync(long tenantId, long invoiceId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        const string sql = """
            SELECT
                allocation_id AS AllocationId,
                invoice_id AS InvoiceId,
                payment_id AS PaymentId,
                invoice_line_id AS InvoiceLineId,
                amount_applied AS AmountApplied,
                created_at AS AllocatedAt
            FROM finance.fee_payment_allocations
            WHERE tenant_id = @TenantId AND invoice_id = @InvoiceId
            ORDER BY created_at DESC, allocation_id DESC;
            """;

        // An invoice with no allocations and an invoice that does not exist for the tenant both
        // give an empty array.
        var items = await connection.QueryAsync<FeePaymentAllocationSummaryDto>(new CommandDefinition(sql, new { TenantId = tenantId, InvoiceId = invoiceId }, cancellationToken: cancellationToken));
        return items.ToArray();
    }
}

public sealed class StudentFeeAccountRepository(IDbConnectionFactory dbConnectionFactory) : IStudentFeeAccountRepository
{
    private readonly IDbConnectionFactory _dbConnectionFactory = dbConnectionFactory;

    /// <summary>
    /// Creates the account with current_balance equal to opening_balance, and turns the bool flag
    /// into an account_status value: true becomes 'active', false becomes 'closed'.
    /// </summary>
    public async Task<long> CreateAsync(CreateStudentFeeAccountRequest request, long tenantId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // The status goes in as text and is cast to finance.account_status_enum in the database,
        // so the bound value must be one of that enum's labels.
        const string sql = """
            INSERT INTO finance.student_fee_accounts
            (tenant_id, student_id, academic_year_id, opening_balance, current_balance, account_status, created_by, updated_by)
            VALUES
            (@TenantId, @StudentId, @AcademicYearId, @OpeningBalance, @OpeningBalance, @IsActive::text::finance.account_status_enum, 0, 0)
            RETURNING student_fee_account_id;
            """;

        // The IsActive property here carries the string label rather than the bool so it binds to
        // @IsActive; OpeningBalance feeds both balance columns.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            TenantId = tenantId,
            request.StudentId,
            request.AcademicYearId,
            request.OpeningBalance,
            IsActive = request.IsActive ? "active" : "closed"
        }, cancellationToken: cancellationToken));
    }

    public Task<StudentFeeAccountSummaryDto?> GetByIdAsync(long tenantId, long studentFeeAccountId, CancellationToken cancellationToken) =>
        QuerySingle(tenantId, studentFeeAccountId, cancellationToken);

    public async Task<IReadOnlyList<StudentFeeAccountSummaryDto>> ListAsync(long tenantId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // Status is read back as a bool: only 'active' maps to true, so 'closed' or any other
        // status gives false, reversing the create mapping. Rows are ordered by student, then
        // academic year.
        const string sql = """
            SELECT
                student_fee_account_id AS StudentFeeAccountId,
                student_id AS StudentId,
                academic_year_id AS AcademicYearId,
                opening_balance AS OpeningBalance,
                current_balance AS CurrentBalance,
                CASE WHEN account_status = 'active' THEN true ELSE false END AS IsActive
            FROM finance.student_fee_accounts
            WHERE tenant_id = @TenantId
            ORDER BY student_id, academic_year_id;
            """;

        var items = await connection.QueryAsync<StudentFeeAccountSummaryDto>(new CommandDefinition(sql, new { TenantId = tenantId }, cancellationToken: cancellationToken));
        return items.ToArray();
    }

    private async Task<StudentFeeAccountSummaryDto?> QuerySingle(long tenantId, long studentFeeAccountId, CancellationToken cancellationToken)
    {
        await using var connection = await _dbConnectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // Same projection as ListAsync, including the status-to-bool CASE, for one account id
        // within the tenant.
        const string sql = """
            SELECT
                student_fee_account_id AS StudentFeeAccountId,
                student_id AS StudentId,
                academic_year_id AS AcademicYearId,
                opening_balance AS OpeningBalance,
                current_balance AS CurrentBalance,
                CASE WHEN account_status = 'active' THEN true ELSE false END AS IsActive
            FROM finance.student_fee_accounts
            WHERE tenant_id = @TenantId AND student_fee_account_id = @StudentFeeAccountId;
            """;

        // Gives the default when the id is unknown for this tenant.
        return await connection.QueryFirstOrDefaultAsync<StudentFeeAccountSummaryDto>(new CommandDefinition(sql, new { TenantId = tenantId, StudentFeeAccountId = studentFeeAccountId }, cancellationToken: cancellationToken));
    }
}
