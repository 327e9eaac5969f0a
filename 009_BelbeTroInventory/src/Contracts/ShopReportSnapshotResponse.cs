/*
 * Groups the sales, movement and stock rows of one shop report into a single immutable record.
 */
using System.Collections.Generic;

namespace BelbeTro.Inventory.Contracts;

public sealed record ShopReportSnapshotResponse(
    IReadOnlyCollection<ShopReportSaleRowResponse> Sales,
    IReadOnlyCollection<ShopReportMovementRowResponse> Movements,
    IReadOnlyCollection<ShopReportStockRowResponse> Stock);
