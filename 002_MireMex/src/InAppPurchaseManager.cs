/*
 * Runs the platform in-app purchase dialog as a phase-driven state machine that is polled once per
 * frame. ShowDialog creates and arms the dialog. Each Update either starts the product-info query
 * or, once the dialog reports Finished, reads its result and moves on: product info, then ticket
 * info, then a purchase only if no valid ticket exists. Success raises OnPurchased, aborts and
 * errors raise OnError, and cancels or thrown exceptions end quietly. Every ending goes through
 * Dispose, which releases the dialog and resets the phase.
 */
using System;
using System.Linq;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Services;

namespace MireMex
{
	public class InAppPurchaseManager : IDisposable
	{
		public enum DialogPhase
		{
			None,
			ProductInfo,
			TicketInfo,
			Purchase,
			PurchaseAbort,
		}

		/// <summary>
		/// ダイアログ
		/// </summary>
		public InAppPurchaseDialog Dialog { get; private set; }
		/// <summary>
		/// ダイアログが有効か
		/// </summary>
		public bool IsDialogActive { get; private set; }
		/// <summary>
		/// ダイアログ状態
		/// </summary>
		private DialogPhase Phase { get; set; }
		/// <summary>
		/// 購入アイテム
		/// </summary>
		private string PurchaseItem { get; set; }

		/// <summary>
		/// エラーイベント
		/// </summary>
		public event Action<DialogPhase,CommonDialogResult> OnError;
		/// <summary>
		/// 購入イベント
		/// </summary>
		public event Action<InAppPurchaseProduct> OnPurchased;

		public InAppPurchaseManager()
		{
		}

		/// <summary>
		/// ダイアログを破棄する
		/// </summary>
		public void Dispose()
		{
			if (Dialog != null)
			{
				Dialog.Dispose();
				Dialog = null;
			}
			
			// Dispose also removes every OnError subscriber, so handlers must be re-added before
			// the next ShowDialog. OnPurchased subscribers are kept.
			IsDialogActive = false;
			Phase = DialogPhase.None;

			// イベントをクリアする
			OnError = null;
		}

		/// <summary>
		/// Only arms the dialog. The product-info request is issued by the next Update, which sees
		/// phase None.
		/// </summary>
		public void ShowDialog(string purchaseItem)
		{
			Dialog = new InAppPurchaseDialog();
			Phase = DialogPhase.None;
			IsDialogActive = true;
			PurchaseItem = purchaseItem;
		}

		public void Update()
		{
			// ダイアログが設定されていない場合は処理しない
			if (Dialog == null || IsDialogActive == false)
			{
				return;
			}
	
			// Each branch after None waits until the dialog's State is Finished, so a dialog that
			// is still running leaves the phase unchanged across frames.
			if (Phase == DialogPhase.None)
			{
				GetProductInfo();
			}
			else if (Phase == DialogPhase.ProductInfo && Dialog.State == CommonDialogState.Finished)
			{
				UpdateProductInfoResult();
			}
			else if (Phase == DialogPhase.TicketInfo && Dialog.State == CommonDialogState.Finished)
			{
				UpdateTicketInfoResult();
			}
			else if (Phase == DialogPhase.Purchase && Dialog.State == CommonDialogState.Finished)
			{
				UpdatePurchaseResult();
			}
			else if (Phase == DialogPhase.PurchaseAbort && Dialog.State == CommonDialogState.Finished)
			{
				UpdatePurchaseAbortResult();
			}
		}

		private void UpdateProductInfoResult()
		{
			if (Dialog.Result == CommonDialogResult.OK)
			{
				GetTicketInfo();
			}
			else if (Dialog.Result == CommonDialogResult.Canceled)
			{
				Cancel();
			}
			else if (Dialog.Result == CommonDialogResult.Aborted)
			{
				OnErrorExecute(Phase, Dialog.Result);
			}
			else if (Dialog.Result == CommonDialogResult.Error)
			{
				OnErrorExecute(Phase, Dialog.Result);
			}
		}
 
		private void UpdateTicketInfoResult()
		{
			if (Dialog.Result == CommonDialogResult.OK)
			{
				var product = GetInAppPurchaseProduct();
				// A ticket that is already valid is reported as purchased without opening the
				// purchase dialog.
				if (!product.IsTicketValid)
				{
					Purchase();
				}
				else
				{
					PurchaseFinished();
				}
			}
			else if (Dialog.Result == CommonDialogResult.Canceled)
			{
				Cancel();
			}
			else if (Dialog.Result == CommonDialogResult.Aborted)
			{
				OnErrorExecute(Phase, Dialog.Result);
			}
			else if (Dialog.Result == CommonDialogResult.Error)
			{
				OnErrorExecute(Phase, Dialog.Result);
			}
		}

		private void UpdatePurchaseResult()
		{
			if (Dialog.Result == CommonDialogResult.OK)
			{
				PurchaseFinished();
			}
			else if (Dialog.Result == CommonDialogResult.Canceled)
			{
				Cancel();
			}
			else if (Dialog.Result == CommonDialogResult.Aborted)
			{
				OnErrorExecute(Phase, Dialog.Result);
			}
			else if (Dialog.Result == CommonDialogResult.Error)
			{
				// A purchase error does not end the flow at once. PurchaseAbort queries ticket
				// info again, so a purchase that went through despite the error is still
				// recognized.
				PurchaseAbort();
			}
		}

		private void UpdatePurchaseAbortResult()
		{
			if (Dialog.Result == CommonDialogResult.OK)
			{
				var product = GetInAppPurchaseProduct();
				// A valid ticket after a failed purchase counts as success. Otherwise OnError is
				// raised with Error, even though the ticket query itself returned OK.
				if (product.IsTicketValid)
				{
					PurchaseFinished();
				}
				else
				{
					OnErrorExecute(Phase, CommonDialogResult.Error);
				}
			}
			else if (Dialog.Result == CommonDialogResult.Canceled)
			{
				Cancel();
			}
			else if (Dialog.Result == CommonDialogResult.Aborted)
			{
				OnErrorExecute(Phase, Dialog.Result);
			}
			else if (Dialog.Result == CommonDialogResult.Error)
			{
				OnErrorExecute(Phase, Dialog.Result);
			}
		}

		private void GetProductInfo()
		{
			try
			{
				Dialog.GetProductInfo(new string[] { PurchaseItem });
				Phase = DialogPhase.ProductInfo;
				IsDialogActive = true;
			}
			catch (Exception)
			{
				// A thrown exception ends the flow through Cancel, so no OnError event is raised
				// for it.
				Cancel();
			}
		}

		private void GetTicketInfo()
		{
			try
			{
				Dialog.GetTicketInfo();
				Phase = DialogPhase.TicketInfo;
				IsDialogActive = true;
			}
			catch (Exception)
			{
				Cancel();
			}
		}

		private void Purchase()
		{
			try
			{
				Dialog.Purchase(PurchaseItem);
				Phase = DialogPhase.Purchase;
				IsDialogActive = true;
			}
			catch(Exception)
			{
				Cancel();
			}
		}

		private void PurchaseFinished()
		{
			var product = GetInAppPurchaseProduct();
			// 購入イベントを実行する
			OnPurchasedExecute(product);

			// OnPurchased runs before Dispose, so handlers can still read Dialog.
			Dispose();
		}

		private void PurchaseAbort()
		{
			try
			{
				Dialog.GetTicketInfo();
				Phase = DialogPhase.PurchaseAbort;
				IsDialogActive = true;
			}
			catch(Exception)
			{
				Cancel();
			}
		}

		/// <summary>
		/// 中断
		/// </summary>
		private void Cancel()
		{
			Dispose();
		}

		// 購入対象の製品を取得する
		private InAppPurchaseProduct GetInAppPurchaseProduct()
		{
			// First throws InvalidOperationException if no product in the list has a Label
			// matching the requested item.
			var product = Dialog.ProductList.First(x => x.Label == PurchaseItem);
			return product;
		}

		private void OnPurchasedExecute(InAppPurchaseProduct product)
		{
 			if (OnPurchased != null)
			{
				OnPurchased(product);
			}
		}

		private void OnErrorExecute(DialogPhase phase, CommonDialogResult result)
		{
			if (OnError != null)
			{
				OnError(phase, result);
			}

			Dispose();
		}
	}
}
