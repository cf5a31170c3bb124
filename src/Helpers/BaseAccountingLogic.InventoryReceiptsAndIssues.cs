/*
 * Records inventory issues and receipts against item locations and their lot or serial records,
 * writes one item transaction row per movement, and, when application defaults enable posting,
 * sends a two-line general ledger entry to PostGL. IssueInventory values stock at the item's
 * average cost. The receipt overload that takes a cost calls UpdateItemCosts, which updates last
 * cost and then average cost through CalculateAverageCost. The receipt overload that takes store
 * and bin finds or creates the location itself and values the receipt at the current average cost.
 * Each method calls SaveChanges on the shared db context at several points, so earlier steps stay
 * saved if a later step fails.
 */
using Talrenia.Accounting.Data;
using Talrenia.Accounting.ViewModels.GLHeader;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers
{
    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {

        /// <summary>
        /// Returns false when the item master or location is not found, when a lot or serial record
        /// is required but not found, or when a serial item is issued in a quantity other than 1.
        /// Otherwise it returns true once the transaction row is saved, whether or not a GL entry
        /// follows. RecordID and ParentID are only used for "WI" transactions.
        /// </summary>
        public virtual bool IssueInventory(decimal Quantity, TKey ItemMasterID, TKey ItemLocationID, DateTime? TransactionDate = null, TKey? ItemLotSerialID = null, string TransactionType = "II", TKey? RecordID=null, TKey? ParentID=null)
        {
            bool Rtn = false;

            IItemMaster<TKey> iMaster = db.ItemMaster.Find(ItemMasterID);

            if (iMaster is not null)
            {
                IItemLocation<TKey>? iLocation = db.ItemLocation.Find(ItemLocationID);

                if (iLocation is not null)
                {

                    // Every tracking type except "None" requires a lot or serial record here,
                    // including "SerialShip". On receipt, only the receipt-tracked types do.
                    if (iMaster.LotSerialTypeSys != "None")
                    {
                        if (iMaster.LotSerialTypeSys == "SerialReceipt" || iMaster.LotSerialTypeSys == "SerialShip")
                        {

                            // A serial record stands for a single unit, so both serial types
                            // accept only a quantity of exactly 1.
                            if (Quantity != 1)
                            {
                                return false;
                            }
                        }

                        IItemLotSerial<TKey>? iLotSerial = db.ItemLotSerial.Find(ItemLotSerialID);
                        if (iLotSerial is null)
                        {
                            return false;
                        }

                        // The quantity is subtracted as given, with no comparison to the balance
                        // on hand, so the lot balance can go below zero. The location balance
                        // below behaves the same way.
                        iLotSerial.Quantity -= Quantity;

                    }


                    iLocation.Quantity -= Quantity;




                    IItemTransaction<TKey> iTransaction = db.ItemTransaction.New();
                    iTransaction.ItemMasterID = ItemMasterID;
                    iTransaction.ItemLocationID = ItemLocationID;
                    iTransaction.ItemLotSerialID = ItemLotSerialID;
                    iTransaction.ItemTransactionTypeSys = TransactionType;
                    // Issues are valued at the item's current average cost rather than a cost
                    // supplied by the caller.
                    iTransaction.TransactionCost = iMaster.AverageCost;
                    iTransaction.Quantity = Quantity;
                    iTransaction.TransactionDate = TransactionDate ?? DateTime.Now;


                    // A "WI" transaction is linked to a WorkOrderItem row. A null RecordID is
                    // stored as default(TKey).
                    if (TransactionType == "WI")
                    {
                        iTransaction.RecordID = RecordID ?? default;
                        iTransaction.TableName = "WorkOrderItem";
                        iTransaction.ParentID = ParentID;
                    }


                    db.ItemTransaction.Add(iTransaction);
                    // The row is saved before the GL step so that IDItemTransaction can be passed
                    // to PostGL as the source reference.
                    db.SaveChanges();


                    Rtn = true;


                    // Example: issuing 3 units at an average cost of 12.50 gives 37.50.
                    decimal TotalCost = iTransaction.TransactionCost * iTransaction.Quantity;

                    IApplicationDefault<TKey>? iAppDefault = db.ApplicationDefault.FirstOrDefault();
                    if (iAppDefault is not null)
                    {

                        // When posting is off or the total is zero, no GL entry is made. The
                        // quantity changes and the transaction row are kept either way.
                        if (iAppDefault.PostToGL && TotalCost != 0)
                        {
                            List<GLDetailViewModelWrapper<TKey>> GLEntry = new();

                            // The entry credits inventory and debits adjustments for the same
                            // amount, so the two lines balance. For "WI" the credit goes to the
                            // WIP account instead of inventory. An unset account ID falls back to
                            // default(TKey).
                            GLDetailViewModelWrapper<TKey> InventoryCredit = new(db.GLDetail.New());
                            if (TransactionType == "WI")
                            {
                                InventoryCredit.GLDetail.GLAccountID = iAppDefault.InventoryWIPGLAccountID ?? default;

                            }
                            else
                            {
                                InventoryCredit.GLDetail.GLAccountID = iAppDefault.InventoryGLAccountID ?? default;

                            }

                            InventoryCredit.Credit = TotalCost;
                            GLEntry.Add(InventoryCredit);


                            GLDetailViewModelWrapper<TKey> InventoryAdjustmentDebit = new(db.GLDetail.New());
                            InventoryAdjustmentDebit.GLDetail.GLAccountID = iAppDefault.InventoryAdjustmentsGLAccountID ?? default;
                            InventoryAdjustmentDebit.Debit = TotalCost;
                            GLEntry.Add(InventoryAdjustmentDebit);

                            string Description = iMaster.ItemNumber + " Inventory Issue";
                            if (TransactionType == "WI")
                            {
                                Description = iMaster.ItemNumber + " Work Order Issue";
                            }



                            PostGL(TransactionDate ?? DateTime.Now, "ItemTransaction", iTransaction.IDItemTransaction, Description, GLEntry);
                        }


                    }


                }
            }

            return Rtn;
        }


        /// <summary>
        /// Receives stock at a cost supplied by the caller. It requires an existing location and,
        /// for "LotReceipt" or "SerialReceipt" items, an existing lot or serial record. It returns
        /// false in the same cases as IssueInventory.
        /// </summary>
        public virtual bool ReceiveInventory(decimal Quantity, decimal Cost,  TKey ItemMasterID, TKey ItemLocationID, DateTime? TransactionDate = null, TKey? ItemLotSerialID = null, string TransactionType = "IR")
        {
            bool Rtn = false;

            IItemMaster<TKey> iMaster = db.ItemMaster.Find(ItemMasterID);

            if (iMaster is not null)
            {
                IItemLocation<TKey>? iLocation = db.ItemLocation.Find(ItemLocationID);

                if (iLocation is not null)
                {

                    // Only receipt-tracked items adjust a lot or serial record. "SerialShip" and
                    // untracked items change only the location quantity.
                    if (iMaster.LotSerialTypeSys == "LotReceipt" || iMaster.LotSerialTypeSys == "SerialReceipt")
                    {
                        if (iMaster.LotSerialTypeSys == "SerialReceipt" )
                        {

                            if (Quantity != 1)
                            {
                                return false;
                            }
                        }

                        IItemLotSerial<TKey>? iLotSerial = db.ItemLotSerial.Find(ItemLotSerialID);
                        if (iLotSerial is null)
                        {
                            return false;
                        }

                        iLotSerial.Quantity += Quantity;
                    }
                    iLocation.Quantity += Quantity;



                  

                    IItemTransaction<TKey> iTransaction = db.ItemTransaction.New();
                    iTransaction.ItemMasterID = ItemMasterID;
                    iTransaction.ItemLocationID = ItemLocationID;
                    iTransaction.ItemLotSerialID = ItemLotSerialID;
                    iTransaction.ItemTransactionTypeSys = TransactionType;
                    // Unlike an issue, the transaction carries the caller's Cost, which also feeds
                    // the cost update below.
                    iTransaction.TransactionCost = Cost;
                    iTransaction.Quantity = Quantity;
                    iTransaction.TransactionDate = TransactionDate ?? DateTime.Now;

                    db.ItemTransaction.Add(iTransaction);
                    db.SaveChanges();


                    Rtn = true;
                    // Runs after SaveChanges because UpdateAverageCost sums the saved location
                    // quantities and subtracts this receipt to get the prior balance. Its return
                    // value is ignored.
                    UpdateItemCosts(ItemMasterID, Quantity, Cost);


                    // Example: 4 units at 10 gives 40.
                    decimal TotalCost = iTransaction.TransactionCost * iTransaction.Quantity;

                    IApplicationDefault<TKey>? iAppDefault = db.ApplicationDefault.FirstOrDefault();
                    if (iAppDefault is not null)
                    {

                        if (iAppDefault.PostToGL && TotalCost != 0)
                        {
                            List<GLDetailViewModelWrapper<TKey>> GLEntry = new();

                            // This entry mirrors the issue entry: it debits inventory and credits
                            // adjustments.
                            GLDetailViewModelWrapper<TKey> InventoryDebit = new(db.GLDetail.New());
                            InventoryDebit.GLDetail.GLAccountID = iAppDefault.InventoryGLAccountID ?? default;
                            InventoryDebit.Debit = TotalCost;
                            GLEntry.Add(InventoryDebit);


                            GLDetailViewModelWrapper<TKey> InventoryAdjustmentCredit = new(db.GLDetail.New());
                            InventoryAdjustmentCredit.GLDetail.GLAccountID = iAppDefault.InventoryAdjustmentsGLAccountID ?? default;
                            InventoryAdjustmentCredit.Credit = TotalCost;
                            GLEntry.Add(InventoryAdjustmentCredit);

                            string Description = iMaster.ItemNumber + " Inventory Receipt";




                            PostGL(TransactionDate ?? DateTime.Now, "ItemTransaction", iTransaction.IDItemTransaction, Description, GLEntry);
                        }


                    }


                }
            }

            return Rtn;
        }


        /// <summary>
        /// Computes a quantity-weighted average of the stock on hand and the receipt. Example: 10
        /// on hand at 5 (total 50) plus 5 received at 8 (total 40) gives 90 / 15 = 6.
        /// </summary>
        public virtual decimal CalculateAverageCost(decimal CurrentQuantityOnHand, decimal CurrentAverageCost, decimal QuantityReceived, decimal ReceivedCost)
        {
            decimal NewAverageCost = 0;

            decimal CurrentTotalCost = CurrentQuantityOnHand * CurrentAverageCost;
            decimal ReceiptTotalCost = QuantityReceived * ReceivedCost;

            // Falls back to the received cost when there is no positive prior stock, when the
            // combined value is not positive, or when the combined quantity is zero, which also
            // avoids dividing by zero. Example: on-hand of -2 returns ReceivedCost unchanged.
            if ((CurrentQuantityOnHand <= 0 || CurrentTotalCost + ReceiptTotalCost <= 0) || CurrentQuantityOnHand + QuantityReceived == 0)
            {
                NewAverageCost = ReceivedCost;
            }
            else
            {
                NewAverageCost = (CurrentTotalCost + ReceiptTotalCost) / (CurrentQuantityOnHand + QuantityReceived);
            }


            return NewAverageCost;
        }

        /// <summary>
        /// Receives stock by location code, store and bin rather than by IDs. It finds the matching
        /// location for the item or creates one, and always marks it active. There is no cost
        /// parameter, so item costs are not updated. It returns false only when the item master is
        /// not found.
        /// </summary>
        public virtual bool ReceiveInventory(decimal Quantity, TKey ItemMasterID, string ItemLocationCode, string Store, string Bin, DateTime? TransactionDate = null, string? ItemLot = null, string? ItemSerial = null, string TransactionType = "IR")
        {
            bool Rtn = false;

            TKey? ItemLotSerialID = null;

            IItemMaster<TKey> iMaster = db.ItemMaster.Find(ItemMasterID);

            if (iMaster is not null)
            {
                IItemLocation<TKey>? itemLocation = db.ItemLocation.Where(a => a.ItemMasterID.Equals(ItemMasterID) && a.LocationCode == ItemLocationCode && a.Store == Store && a.Bin == Bin).FirstOrDefault();

                if (itemLocation is not null)
                {
                    itemLocation.Quantity += Quantity;
                    itemLocation.Active = true;
                }
                else
                {
                    itemLocation = db.ItemLocation.New();
                    itemLocation.ItemMasterID = ItemMasterID;
                    itemLocation.Quantity = Quantity;
                    itemLocation.Store = Store;
                    itemLocation.Bin = Bin;
                    itemLocation.LocationCode = ItemLocationCode;
                    itemLocation.Active = true;
                    db.ItemLocation.Add(itemLocation);
                }



                // Saving here gives a newly added location its IDItemLocation before any lot or
                // serial row refers to it.
                db.SaveChanges();

                // A lot is handled only when the item is "LotReceipt" and a lot number is
                // supplied. In every other case ItemLotSerialID stays null and only the location
                // changes.
                if (iMaster.LotSerialTypeSys == "LotReceipt" && ItemLot is not null)
                {


                    // Lots are matched by lot number within this location, so the same lot number
                    // at another location gets its own row.
                    IItemLotSerial<TKey>? itemLotSerial = db.ItemLotSerial.Where(a => a.LotNumber == ItemLot && a.ItemLocationID.Equals(itemLocation.IDItemLocation)).FirstOrDefault();
                    if (itemLotSerial is null)
                    {
                        itemLotSerial = db.ItemLotSerial.New();
                        itemLotSerial.ItemLocationID = itemLocation.IDItemLocation;
                        itemLotSerial.LotNumber = ItemLot;
                        itemLotSerial.SerialNumber = "None";
                        itemLotSerial.Quantity = Quantity;
                        db.ItemLotSerial.Add(itemLotSerial);
                        // The save gives the new lot its ID before it is copied into
                        // ItemLotSerialID.
                        db.SaveChanges();
                    }
                    else
                    {
                        itemLotSerial.Quantity += Quantity;
                    }

                    ItemLotSerialID = itemLotSerial.IDItemLotSerial;
                }
                else if (iMaster.LotSerialTypeSys == "SerialReceipt" && ItemSerial is not null)
                {
                    // Serials are matched by serial number alone, across all locations and items.
                    // An existing serial is moved to this location and its quantity is increased.
                    IItemLotSerial<TKey>? itemLotSerial = db.ItemLotSerial.Where(a => a.SerialNumber == ItemSerial).FirstOrDefault();
                    if (itemLotSerial is null)
                    {
                        itemLotSerial = db.ItemLotSerial.New();
                        itemLotSerial.ItemLocationID = itemLocation.IDItemLocation;
                        itemLotSerial.SerialNumber = ItemSerial;
                        itemLotSerial.LotNumber = "None";
                        itemLotSerial.Quantity = Quantity;
                        db.ItemLotSerial.Add(itemLotSerial);
                        db.SaveChanges();
                    }
                    else
                    {
                        itemLotSerial.ItemLocationID = itemLocation.IDItemLocation;
                        itemLotSerial.Quantity += Quantity;
                    }


                    ItemLotSerialID = itemLotSerial.IDItemLotSerial;
                }

                IItemTransaction<TKey> iTransaction = db.ItemTransaction.New();
                iTransaction.ItemMasterID = ItemMasterID;
                iTransaction.ItemLocationID = itemLocation.IDItemLocation;
                iTransaction.ItemLotSerialID = ItemLotSerialID;
                iTransaction.ItemTransactionTypeSys = TransactionType;
                // The receipt is valued at the current average cost, so receiving through this
                // overload leaves LastCost and AverageCost unchanged.
                iTransaction.TransactionCost = iMaster.AverageCost;
                iTransaction.Quantity = Quantity;
                iTransaction.TransactionDate = TransactionDate ?? DateTime.Now;

                db.ItemTransaction.Add(iTransaction);
                db.SaveChanges();


                Rtn = true;



                // Example: 2 units at an average cost of 7 gives 14. If the average cost is zero,
                // the total is zero and no GL entry is posted.
                decimal TotalCost = iTransaction.TransactionCost * iTransaction.Quantity;

                IApplicationDefault<TKey>? iAppDefault = db.ApplicationDefault.FirstOrDefault();
                if (iAppDefault is not null)
                {

                    if (iAppDefault.PostToGL && TotalCost != 0)
                    {
                        List<GLDetailViewModelWrapper<TKey>> GLEntry = new();

                        GLDetailViewModelWrapper<TKey> InventoryDebit = new(db.GLDetail.New());
                        InventoryDebit.GLDetail.GLAccountID = iAppDefault.InventoryGLAccountID ?? default;
                        InventoryDebit.Debit = TotalCost;
                        GLEntry.Add(InventoryDebit);


                        GLDetailViewModelWrapper<TKey> InventoryAdjustmentCredit = new(db.GLDetail.New());
                        InventoryAdjustmentCredit.GLDetail.GLAccountID = iAppDefault.InventoryAdjustmentsGLAccountID ?? default;
                        InventoryAdjustmentCredit.Credit = TotalCost;
                        GLEntry.Add(InventoryAdjustmentCredit);

                        string Description = iMaster.ItemNumber + " Inventory Receipt";




                        PostGL(TransactionDate ?? DateTime.Now, "ItemTransaction", iTransaction.IDItemTransaction, Description, GLEntry);
                    }


                }


            }


            return Rtn;
        }




        /// <summary>
        /// Runs both updates in turn, even if the first fails, and returns true only when both
        /// succeed. Each update saves on its own.
        /// </summary>
        public virtual bool UpdateItemCosts(TKey ItemMasterID, decimal QuantityReceived, decimal ReceivedCost)
        {
            bool Rtn = false;
            bool LastCostUpdate = UpdateLastCost(ItemMasterID, ReceivedCost);
            bool AverageCostUpdate = UpdateAverageCost(ItemMasterID, QuantityReceived, ReceivedCost);

            if (LastCostUpdate && AverageCostUpdate)
            {
                Rtn = true;
            }

            return Rtn;
        }


        /// <summary>
        /// Overwrites LastCost with the latest receipt cost, ignoring quantity. Returns false only
        /// when the item master is not found.
        /// </summary>
        public virtual bool UpdateLastCost(TKey ItemMasterID, decimal ReceivedCost)
        {
            bool Rtn = false;


            IItemMaster<TKey>? iMaster = db.ItemMaster.Find(ItemMasterID);
            if (iMaster is not null)
            {
                iMaster.LastCost = ReceivedCost;
                db.SaveChanges();
                Rtn = true;

            }


            return Rtn;
        }

        /// <summary>
        /// Reads the prior on-hand quantity and average cost, computes the new average with
        /// CalculateAverageCost, and saves it. Returns false only when the item master is not
        /// found.
        /// </summary>
        public virtual bool UpdateAverageCost(TKey ItemMasterID, decimal QuantityReceived, decimal ReceivedCost)
        {
            bool Rtn = false;
            decimal NewAverageCost = 0;


            IItemMaster<TKey>? iMaster = db.ItemMaster.Find(ItemMasterID);
            if (iMaster is not null)
            {
                // The stored location totals already include the receipt, so it is subtracted back
                // out. Example: locations summing to 15 after receiving 5 give 10 prior units. The
                // sum covers every location of the item, whatever its Active flag.
                decimal CurrentQuantityOnHand = db.ItemLocation.Where(il => il.ItemMasterID.Equals(ItemMasterID)).Sum(il => il.Quantity) - QuantityReceived;
                decimal CurrentAverageCost = iMaster.AverageCost;

                NewAverageCost = CalculateAverageCost(CurrentQuantityOnHand, CurrentAverageCost, QuantityReceived, ReceivedCost);


                iMaster.AverageCost = NewAverageCost;
                db.SaveChanges();

                Rtn = true;

            }


            return Rtn;
        }



    }
}
