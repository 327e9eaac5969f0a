/*
 * Holds one stock movement row for a shop report, with its campus, warehouse and product; invoice
 * id, invoice number and notes may be null.
 */
using System;

namespace BelbeTro.Inventory.Contracts;

public sealed record ShopReportMovementRowResponse(
    long MovementId,
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    long ProductId,
    string Sku,
    string ProductName,
    DateTime MovementDate,
    decimal Quantity,
    decimal UnitCost,
    long? SaleInvoiceId,
    string? InvoiceNumber,
    string? Notes);
