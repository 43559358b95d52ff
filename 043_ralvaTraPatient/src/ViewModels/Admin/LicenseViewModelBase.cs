/*
 * Loads license data, lists the user's orders and turns the selected order into a printable
 * document for license screens. Subclasses supply the refresh, the purchase and the confirmation
 * text through the abstract hooks. This base wraps those hooks with a wait cursor, reports errors
 * into State.Error and asks a yes/no question before any purchase. Picking an order drives
 * everything else: when its Products are missing, a worker thread fetches them, then stores them
 * and rebuilds OrderDoc on the dispatcher thread; otherwise OrderDoc is rebuilt at once.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Reports;
using ralvaTra.Patient.Reports.Parser;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.ViewModels.Admin
{
	public abstract class LicenseViewModelBase : PatientViewModelBase
	{
		/// <summary>
		/// Fixed-layout form of the built order, exposed through OrderDoc; _orderFlowDoc is the
		/// filled flow document that printing uses.
		/// </summary>
		private FixedDocumentSequence _OrderDoc = null;
		protected FlowDocument _orderFlowDoc = null;

		private bool _hasData = false;
		private ProductOrder[] _myOrders;
		/// <summary>
		/// Held so that a newer selection can abort a fetch that is still running.
		/// </summary>
		private System.Threading.Thread _getOrderProductsThread = null;
		protected ProductOrder _selectedOrder;
		/// <summary>
		/// Hooks that subclasses implement; the public or command wrappers here supply the cursor,
		/// confirmation and error handling.
		/// </summary>
		protected abstract void _OnRefreshLicenseData();
		protected abstract void _OnExecutePurchase();
		protected abstract string _GetConfirmPurchaseMessage();

		public void RefreshLicenseData()
		{
			try
			{
				using (new WaitCursor(false))
				{
					_OnRefreshLicenseData();
					// Set only when the refresh hook returns without throwing.
					HasData = true;
				}
			}
			catch (Exception ex)
			{
				// An exception whose message equals this resource key means licensed operations
				// are disabled. It is shown as an OK dialog with help desk details instead of
				// going to State.Error.
				if (ex.Message == "LicensedOperationsDisabledMessageString")
				{
					var vm = new OkControlViewModel(_LoadString("LicensedOperationsDisabledMessageString")
													+ "\n\n" + _LoadString("HelpDeskContactInformationString"));

					_GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.CommonControls.OkControl",
					"ralvaTra.Patient.Controls", vm);
				}
				else
				{
					State.Error = ex; 
				}
			}
		}

		public bool HasData
		{
			get => _hasData;
			set
			{
				_hasData = value;
				_SendPropertyChanged("HasData");
			}
		}

		public ProductOrder[] MyOrders
		{
			get => _myOrders;
			set
			{
				_myOrders = value;
				_SendPropertyChanged("MyOrders");
			}
		}

		public virtual ProductOrder SelectedOrder
		{
			get => _selectedOrder;
			set
			{
				// Picking the same order again returns here, so nothing is fetched or rebuilt.
				if (value == _selectedOrder)
				{
					return;
				}

				_selectedOrder = value;
				_SendPropertyChanged("SelectedOrder");

				// Only a non-null order whose Products are still null needs a fetch. A null
				// selection takes the else branch and builds the document without order data.
				if (_selectedOrder != null && _selectedOrder.Products == null)
				{
					// Sometimes if you click fast on different orders, the app closes
					if (_getOrderProductsThread != null)
					{
						_getOrderProductsThread.Abort();
						_getOrderProductsThread = null;
					}

					// Assigned on the worker thread and read later in the dispatcher callback.
					ProductForOrder[] products = null;
					_getOrderProductsThread = new System.Threading.Thread(() =>
					{
						// A failed fetch, e.g. an unreachable server, is reported instead of ending the
						// process on this worker thread; an abort from a newer pick is not reported.
						try
						{
						using (new WaitCursor(false))
						{
							products = _PatientDataSource.GetProductsForOrder(_selectedOrder.OrderNumber);

							// modify in main thread
							Application.Current.Dispatcher.Invoke(new Action(() =>
							{
								// Re-reads the selection on the UI thread, because it may have
								// been cleared to null while the fetch was running.
								if (_selectedOrder != null)
								{
									_selectedOrder.Products = products;
									_CreateOrderDoc();
								}
							}));
						}
						}
						catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
						{
							State.Error = ex;
						}
					});

					_getOrderProductsThread.Start();
				}
				else
				{
					// Sometimes if you click fast on different orders, the app closes
					if (_getOrderProductsThread != null)
					{
						_getOrderProductsThread.Abort();
						_getOrderProductsThread = null;
					}

					// Products are already loaded, or the selection is null.
					_CreateOrderDoc();
				}
			}
		}

		public FlowDocument OrderFlowDocTemplate { get; set; }

		public FixedDocumentSequence OrderDoc
		{
			get => _OrderDoc;
			private set
			{
				try
				{
					// Assigning the same instance does not raise a change notification.
					if (value == _OrderDoc)
					{
						return;
					}

					_OrderDoc = value;

					_SendPropertyChanged("OrderDoc");
				}
				catch (Exception ex)
				{
					State.Error = ex;
				}
			}
		}

		public Command PurchaseCommand { get; private set; }
		public Command PrintCommand { get; private set; }

		protected LicenseViewModelBase(IPatientData source, PatientStateManager state)
			: base(source, state, requiresLogin: true)
		{
			// Clearing HasData on logout hides license data until the next successful refresh.
			State.LoginViewModel.LoggedOut += ((sender, args) => { HasData = false; });

			_InitializeCommands();
		}

		protected virtual void _InitializeCommands()
		{
			PurchaseCommand = new Command(_CanPurchase, _ExecutePurchase);
			PrintCommand = new Command(_CanPrint, _ExecutePrint);
		}

		/// <summary>
		/// Records the error and then rethrows, so the command still sees the failure.
		/// </summary>
		private bool _CanPrint()
		{
			try
			{
				return _OnCanPrint();
			}
			catch (Exception ex)
			{
				State.Error = ex;
				throw;
			}
		}

		private void _ExecutePrint()
		{
			try
			{
				_OnExecutePrint();
			}
			catch (Exception ex)
			{
				State.Error = ex;
			}
		}

		protected virtual bool _OnCanPrint()
		{
			// Printing needs an order and a flow document, and that document exists only after a
			// build from OrderFlowDocTemplate.
			return SelectedOrder != null && _orderFlowDoc != null;
		}

		protected virtual void _OnExecutePrint()
		{
			ReportHelper.Print(_orderFlowDoc);
		}

		private bool _CanPurchase()
		{
			try
			{
				return _OnCanPurchase();
			}
			catch (Exception ex)
			{
				State.Error = ex;
				throw;
			}
		}

		protected virtual bool _OnCanPurchase()
		{
			return true;
		}

		private void _ExecutePurchase()
		{
			try
			{
				using (new WaitCursor(false))
				{
					// Any answer other than Yes returns without calling the purchase hooks.
					var result = _GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("ConfirmPurchaseString"), _GetConfirmPurchaseMessage());

					if (result != Toolbox.Utils.Interfaces.MessageBoxResult.Yes)
						return;

					_OnExecutePurchase();
					_OnPostExecutePurchase();
				}
			}
			catch (System.ServiceModel.FaultException)
			{
				State.Error = new Exception(_LoadString("YourRequestCannotBeProcessedString"));
			}
			catch (Exception ex)
			{
				State.Error = ex;
				throw;
			}
		}

		protected virtual void _OnPostExecutePurchase()
		{ }


		protected void _GetMyOrders()
		{
			// Fetches on a thread-pool task and applies the results through the dispatcher, newest
			// OrderDate first. Setting SelectedOrder to null rebuilds the document without order
			// data, unless it was already null.
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				try
				{
					using (new WaitCursor(true))
					{
						var orders = _PatientDataSource.GetMyOrders();
						_DispatcherInvoke(() =>
						{
							MyOrders = orders.OrderByDescending(o => o.OrderDate).ToArray();
							SelectedOrder = null;
						});
					}
				}
				catch (Exception ex)
				{
					State.Error = ex;
				}
			});
		}

		private void _CreateOrderDoc()
		{
			try
			{
				OrderDoc = ReportHelper.CreateFixedDocument(_BuildOrderDocument());
			}
			catch (Exception ex)
			{
				State.Error = ex;
			}
		}

		/// <summary>
		/// Without a template this returns an empty FlowDocument and leaves _orderFlowDoc as it
		/// was.
		/// </summary>
		private FlowDocument _BuildOrderDocument()
		{
			var doc = new FlowDocument();

			if (OrderFlowDocTemplate != null)
			{
				doc = ReportHelper.Clone(OrderFlowDocTemplate);

				var docmanager = new DocumentManager
				{
					XamlDocument = doc
				};

				var images = docmanager.GetImageList();
				foreach (var image in images)
				{
					// Images are written only when the selected order has a non-empty
					// DistributorLogo; each non-empty image name in the template gets that logo at
					// width 100.
					if (string.IsNullOrEmpty(image) == false &&
						SelectedOrder != null &&
						SelectedOrder.DistributorLogo != null &&
						SelectedOrder.DistributorLogo.Length > 0)
					{
						var imageContract = new ReportTypeImage();
						imageContract.ImageName = image;
						imageContract.Data = SelectedOrder.DistributorLogo ?? _GetFenmerioLogo();
						imageContract.ImageWidth = 100;
						ImageHelper.ImageToFolder(imageContract.Data, imageContract.ImageName, imageContract.ImageWidth.Value);
					}
				}

				docmanager.ReadFlowDocument();

				if (SelectedOrder != null)
				{
					// Fills inline fields by reflection. A field named like a public property of
					// the order gets that value's ToString(); for example, "OrderNumber" gets
					// SelectedOrder.OrderNumber as text. A null property value leaves the field
					// unchanged. "CurrentDate" gets today's long date only when the order has no
					// property of that name.
					var inlineFields = docmanager.PopulateInlineFieldContracts().ToList();

					var propertyInfos = SelectedOrder.GetType().GetProperties().ToList();

					for (int i = 0; i < inlineFields.Count; i++)
					{
						var contract = inlineFields[i];
						var fieldProperty = propertyInfos.FirstOrDefault(u => u.Name == contract.FieldName);
						if (fieldProperty != null)
						{
							var value = fieldProperty.GetValue(SelectedOrder, null);
							if (value != null)
							{
								contract.Value = value.ToString();
							}
						}
						else if (contract.FieldName == "CurrentDate")
						{
							contract.Value = DateTime.Now.ToLongDateString();
						}
					}

					docmanager.AddValues(inlineFields.ToArray());
				}

				_orderFlowDoc = docmanager.XamlDocument;

				// adding table
				if (SelectedOrder != null)
				{
					if (SelectedOrder.Products != null)
					{
						// Each product is appended as a table followed by an empty paragraph,
						// which separates it from the next table.
						foreach (var productForOrder in SelectedOrder.Products)
						{
							var table = _AddProductToReport(productForOrder);
							_orderFlowDoc.Blocks.Add(table);
							var paragraph = new Paragraph();
							_orderFlowDoc.Blocks.Add(paragraph);
						}
					}
				}

				return _orderFlowDoc;
			}

			return doc;
		}

		private static byte[] _GetFenmerioLogo()
		{
			Uri myImgUri = new Uri("pack://application:,,,/ralvaTra.Patient.CommonUI;component/CustomImages/fenmerio_logo.jpg");

			// Reads the embedded logo resource into a buffer sized to the stream length, using a
			// single Read call.
			using (var sr = Application.GetResourceStream(myImgUri).Stream)
			{
				var buf = new byte[sr.Length];
				sr.Read(buf, 0, buf.Length);
				return buf;
			}
		}

		private Table _AddProductToReport(ProductForOrder product)
		{
			// The properties list is built but never read below.
			var properties = product.GetType().GetProperties().ToList();

			var table = new Table();
			try
			{
				// FindResource throws if the style is missing from application resources, and the
				// error reaches the caller.
				table.Style = (Style)Application.Current.FindResource("ProductTableStyle");
			}
			catch (Exception)
			{
				throw;
			}

			// Two columns, 120 and 180 device-independent units wide, holding label/value pairs
			// across four rows.
			int[] widths = { 120, 180 };
			foreach (var width in widths)
			{
				var column = new TableColumn();
				column.Width = new GridLength(width);
				table.Columns.Add(column);
			}

			var rowGroup = new TableRowGroup();
			table.RowGroups.Add(rowGroup);

			var currentRow = new TableRow();

			_AddCell("Product type", currentRow, 0);
			_AddCell(product.ProductType, currentRow, 0);
			table.RowGroups[0].Rows.Add(currentRow);

			currentRow = new TableRow();
			_AddCell("Unit price", currentRow, 0);
			_AddCell(product.UnitPriceString, currentRow, 0);
			table.RowGroups[0].Rows.Add(currentRow);

			currentRow = new TableRow();
			_AddCell("Quantity", currentRow, 0);
			_AddCell(product.Quantity + "", currentRow, 0);
			table.RowGroups[0].Rows.Add(currentRow);

			currentRow = new TableRow();
			_AddCell("Price", currentRow, 0);
			_AddCell(product.PriceString, currentRow, 0);
			table.RowGroups[0].Rows.Add(currentRow);

			return table;
		}

		private static void _AddCell(string value, TableRow currentRow, int index)
		{
			var paragraph = new Paragraph(new Run(value));
			// Index 0 selects the StrongNormalText style and any other index selects NormalText.
			if (index == 0)
			{
				paragraph.Style = (Style)Application.Current.FindResource("StrongNormalText");
			}
			else
			{
				paragraph.Style = (Style)Application.Current.FindResource("NormalText");
			}

			var cell = new TableCell(paragraph);
			cell.Style = (Style)Application.Current.FindResource("ProductTableCell");
			currentRow.Cells.Add(cell);
		}

		/// <summary>
		/// License screens do nothing when static data is refreshed.
		/// </summary>
		protected override void _StaticDataRefreshed(RefreshHint hint)
		{ }
	}
}
