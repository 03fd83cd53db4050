/*
 * Stand-in for the PlayStation Mobile runtime's services (Sce.PlayStation.Core.Services), which
 * can't be had off the device: the account's unique id and the in-app purchase store. The store
 * can't be reached, so every request finishes at once and nothing is ever bought; only test code
 * sets IsPurchaseAcceptedForTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sce.PlayStation.Core.Services
{
    public static class AccountInformation
    {
        /// <summary>
        /// 16 bytes derived from this machine and user, the same on every call.
        /// </summary>
        public static byte[] UniqueID
        {
            get { return MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)); }
        }
    }

    public enum CommonDialogState
    {
        None,
        Running,
        Finished,
    }

    public enum CommonDialogResult
    {
        OK,
        Canceled,
        Aborted,
        Error,
    }

    public class InAppPurchaseProduct
    {
        public string Label { get; set; }

        public bool IsTicketValid { get; set; }
    }

    public class InAppPurchaseDialog : IDisposable
    {
        /// <summary>
        /// Set by test code alone: the store then accepts a purchase.
        /// </summary>
        public static bool IsPurchaseAcceptedForTest;

        public CommonDialogState State { get; private set; }

        public CommonDialogResult Result { get; private set; }

        public List<InAppPurchaseProduct> ProductList { get; private set; }

        public InAppPurchaseDialog()
        {
            this.ProductList = new List<InAppPurchaseProduct>();
        }

        public void GetProductInfo(string[] labels)
        {
            this.ProductList = labels.Select(x => new InAppPurchaseProduct() { Label = x }).ToList();
            Finish(CommonDialogResult.OK);
        }

        public void GetTicketInfo()
        {
            Finish(CommonDialogResult.OK);
        }

        public void Purchase(string label)
        {
            if (!IsPurchaseAcceptedForTest)
            {
                Finish(CommonDialogResult.Error);
                return;
            }
            foreach (var product in this.ProductList.Where(x => x.Label == label))
            {
                product.IsTicketValid = true;
            }
            Finish(CommonDialogResult.OK);
        }

        public void Dispose()
        {
            this.State = CommonDialogState.None;
        }

        void Finish(CommonDialogResult result)
        {
            this.Result = result;
            this.State = CommonDialogState.Finished;
        }
    }
}
