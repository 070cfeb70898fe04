/*
 * Drives the field behaviour of the expense form's receipt and amount steps and turns the finished
 * form into a submission. Choosing a locale shows either tax fields, filled by backing tax out of
 * a tax-inclusive total, or foreign-currency amount fields. Camera or gallery images are copied
 * into `_receiptFile` as bytes, which `ViewImage` and `CreateReport` later read. Each step has a
 * validator that flags every field it checks as missing; the step navigation in the other half of
 * the class calls them. `CreateReport` packs the fields into multipart form data, picks an update
 * or submit call on `isEdit` and `_selectedExpenseReport`, then notifies through `MessagingCenter`
 * and closes the page on "success".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MR.Gestures;
using Plugin.Media;
using Plugin.Media.Abstractions;
using QuataTix.Assets.UIHelpers;
using QuataTix.Models;
using QuataTix.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Phone 
{
	public partial class PhoneExpenseFormPage : ContentPage
	{
		/// <summary>
		/// Resets the amount area for a new locale: both amount layouts and all tax fields are
		/// hidden and the receipt amounts cleared. A home locale (`IsHomeLocale == 1`) then shows
		/// the final amount and tax fields, with auto-tax checked. Any other locale shows the
		/// foreign and local receipt amounts instead.
		/// </summary>
		private void LocaleSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
		{
			var localeSelected = e.Value as ExpenseLocaleModel;
			HideFinalAmountFields();
			HideTaxFields();
			localReceiptAmountEntry.Text = string.Empty;
			foreignReceiptAmountEntry.Text = string.Empty;
			// Tax entries are recomputed only when a final amount exists, passing the same text as
			// old and new value.
			if(!string.IsNullOrEmpty(finalAmountEntry.Text))
				CalculateLocaleTax(new object(), new TextChangedEventArgs(finalAmountEntry.Text, finalAmountEntry.Text));
			if(localeSelected != null)
			{
				if(localeSelected.IsHomeLocale == 1)
				{
					finalAmountField.IsVisible = true;
					taxFields.IsVisible = true;
					applyTaxCheckBox.IsChecked = true;
					// The label opens with "(", so a length above 1 means a rate was already added
					// and needs a ", " first. With `Localtax2` 5 and `Localtax3` 7 it reads "(GST:
					// 5%, PST: 7%)".
					var taxLblText = "(";
					// A null rate compares as false here, so its field stays hidden just like a
					// zero rate.
					if(localeSelected.Localtax > 0)
					{
						hstField.IsVisible = true;
						taxLblText = taxLblText+"HST: "+localeSelected.Localtax+"%";
					}
					if(localeSelected.Localtax2 > 0)
					{
						gstField.IsVisible = true;
						if(taxLblText.Length > 1)
						{
							taxLblText = taxLblText + ", ";
						}
						taxLblText = taxLblText+"GST: "+localeSelected.Localtax2+"%";
					}
					if(localeSelected.Localtax3 > 0)
					{
						pstField.IsVisible = true;
						if(taxLblText.Length > 1)
						{
							taxLblText = taxLblText + ", ";
						}
						taxLblText = taxLblText+"PST: "+localeSelected.Localtax3+"%";
					}
					if(localeSelected.Localtax4 > 0)
					{
						qstField.IsVisible = true;
						if(taxLblText.Length > 1)
						{
							taxLblText = taxLblText + ", ";
						}
						taxLblText = taxLblText+"QST: "+localeSelected.Localtax4+"%";
					}
					taxLblText = taxLblText + ")";
					applyTaxCheckBox.Text = "Apply Sales Tax " + taxLblText;
				}
				else
				{
					// Foreign locales use the local receipt amount as the total, so the final
					// amount is cleared and hidden. The tax fields stay hidden from the reset
					// above.
					finalAmountEntry.Text = string.Empty;
					foreignCurrencyFields.IsVisible = true;
					finalAmountField.IsVisible = false;
				}
			}
			else
			{
				taxFields.IsVisible = false;
			}
		}
		private void HideTaxFields()
		{
			gstField.IsVisible = false;
			hstField.IsVisible = false;
			pstField.IsVisible = false;
			qstField.IsVisible = false;
			taxFields.IsVisible = false;
		}
		private void HideFinalAmountFields()
		{
			finalAmountField.IsVisible = false;
			foreignCurrencyFields.IsVisible = false;
		}
		/// <summary>
		/// While auto-tax is checked the four tax entries are locked and greyed, because
		/// `CalculateLocaleTax` fills them. Unchecking makes them editable with the form colour
		/// again. The recalculation at the end runs in both cases, so entries start from the
		/// computed values either way.
		/// </summary>
		private void ToggleSalesTax(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
		{
			if (e.IsChecked.Value)
			{
				hstEntry.IsEnabled = false;
				hstEntryLayout.ContainerBackgroundColor = Color.FromHex("#CFCFCF");
				gstEntry.IsEnabled = false;
				gstEntryLayout.ContainerBackgroundColor = Color.FromHex("#CFCFCF");
				pstEntry.IsEnabled = false;
				pstEntryLayout.ContainerBackgroundColor = Color.FromHex("#CFCFCF");
				qstEntry.IsEnabled = false;
				qstEntryLayout.ContainerBackgroundColor = Color.FromHex("#CFCFCF");
			}
			else
			{
				hstEntry.IsEnabled = true;
				hstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources["formFieldGreen"];
				gstEntry.IsEnabled = true;
				gstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources["formFieldGreen"];
				pstEntry.IsEnabled = true;
				pstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources["formFieldGreen"];
				qstEntry.IsEnabled = true;
				qstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources["formFieldGreen"];
			}
			CalculateLocaleTax(new object(), new TextChangedEventArgs(finalAmountEntry.Text, finalAmountEntry.Text));
		}
		/// <summary>
		/// Shows the description and GL account code for a concrete type. "Other" is skipped
		/// because its real type comes from the second dropdown through
		/// `OtherExpenseTypeSelectionChanged`. The container is only ever shown here; `HideFields`
		/// hides it again.
		/// </summary>
		private void PopulateExpenseTypeDescription(ExpenseTypeModel expenseType) 
		{
			if(expenseType != null && expenseType.Name != "Cash Advance (received)" && expenseType.Name != "Other") 
			{
				expenseTypeDescriptionContainer.IsVisible = true;
				expenseTypeDescription.Text = expenseType.Description;
				glAccount.Text = expenseType.GlAccountCode;
			}
		}
		private void OtherExpenseTypeSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
		{
			PopulateExpenseTypeDescription(e.Value as ExpenseTypeModel);
		}
		/// <summary>
		/// Disabling also clears the selection, so no project from a previous client is kept.
		/// `CreateReport` then sends "0" as `projectId`.
		/// </summary>
		private void ToggleProjectDropDown(bool enable)
		{
			if(!enable)
			{
				projectDropdown.SelectedItem = null;
				projectDropdown.IsEnabled = false;
				projectDropdownLayout.ContainerBackgroundColor = Color.FromHex("#A5A5A5");
				projectDropdown.Watermark = "-";
			}
			else
			{
				projectDropdown.IsEnabled = true;
				projectDropdownLayout.ContainerBackgroundColor = (Color)Application.Current.Resources["formFieldGreen"];
				projectDropdown.Watermark = "Select a project";
			}
		}
		private void ClientDropDownSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
		{
			
			// Reads the dropdown itself rather than `e.Value`. A null selection covers a cleared
			// client.
			var clientSelected = clientDropdown.SelectedItem as ClientModel;
			if(clientSelected != null)
			{
				ToggleProjectDropDown(true);
				// Passes the client's `Id` to the view model so the project dropdown gets options
				// for that client.
				this._viewModel.SetClientProjectOptions(clientSelected.Id);
			}
			else
			{
				ToggleProjectDropDown(false);
			}
		}
		public async Task PickImageAsync()
		{
			var pickImage = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
				 {
				 	PhotoSize = PhotoSize.Custom,
				 	CustomPhotoSize = 40, //(40% of original image)
				 });
			// A null result means no photo was picked, and any receipt already held is kept.
			if (pickImage == null)
				return; 
			
			SetReceiptFile (pickImage.GetStream ());
		}
		/// <summary>
		/// Copies the whole stream into memory and disposes the source, so the caller hands the
		/// stream over. Any earlier receipt is replaced, always under the name "Receipt.jpg". The
		/// link that opens `ViewImage` is then shown.
		/// </summary>
		public void SetReceiptFile(Stream stream)
		{
			using (var memoryStream = new MemoryStream())
			{
				stream.CopyTo(memoryStream);
				_receiptFile = new ReceiptFileModel() {Name="Receipt.jpg", Content=memoryStream.ToArray()};
				stream.Dispose();
			}
			this.viewImageLbl.IsVisible = true;
		}
		private async void ChooseFile(object sender, EventArgs e)
		{
			await PickImageAsync();
		}
		/// <summary>
		/// In-memory bytes win over `_receiptFileUrl`, so a newly captured receipt hides the stored
		/// one.
		/// </summary>
		private void ViewImage(object sender, TapEventArgs e)
		{
			if(_receiptFile != null)
			{
				Navigation.PushAsync(new PhoneImagePage(_receiptFile.Content));
			}
			else
			{
				Navigation.PushAsync(new PhoneImagePage(_receiptFileUrl));
			}
		}
		private async void TakePictureWithCameraAsync(object sender, EventArgs e)
		{
			MediaFile photo = null;
				try
				{
					// Any exception from the capture is swallowed and leaves `photo` null, so the
					// current receipt stays unchanged.
					photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions //takes a picture
					{
						DefaultCamera = CameraDevice.Rear,
					});
				}
				catch(Exception)
				{
				}
			if(photo != null)
			{
				SetReceiptFile (photo.GetStream ());
			}
		}
		/// <summary>
		/// Passes when an existing report was tapped or a label was typed for a new one.
		/// `errorMessage1_2` shows whenever no report is selected, even if the label makes the step
		/// valid.
		/// </summary>
		private bool ValidateReportStep()
		{
			var anyErrors = false;
			if(_selectedExpenseReport == null)
				this.errorMessage1_2.IsVisible = true;
			if (string.IsNullOrEmpty (expenseLblEntry.Text) && _selectedExpenseReport == null) {
				this.errorMessage1.IsVisible = true;
				expenseLblEntryLayout.HasError = true;
				expenseLblEntryLayout.ErrorText = "Report Label is required";
				
				anyErrors = true;
			}
			return !anyErrors;
		}
		/// <summary>
		/// All four checks run without stopping early, so every missing field is flagged in one
		/// pass.
		/// </summary>
		private bool ValidateReceiptStep()
		{
			var anyErrors = false;
			this.errorMessage2.IsVisible = false;

			if (clientDropdown.SelectedItem == null) {
				clientDropdownLayout.HasError = true;
				clientDropdownLayout.ErrorText = "Client is required";
				anyErrors = true;
			} 
			if (string.IsNullOrEmpty (dateEntry.Date.ToString())) {
				dateEntryLayout.HasError = true;
				dateEntryLayout.ErrorText = "Date is required";
				anyErrors = true;
			}  
			if (string.IsNullOrEmpty (descriptionEntry.Text)) {
				descriptionEntryLayout.HasError = true;
				descriptionEntryLayout.ErrorText = "Description is required";
				anyErrors = true;
			}  
			if(paymentDropdown.SelectedItem == null) {
				paymentDropdownLayout.HasError = true;
				paymentDropdownLayout.ErrorText = "Payment Source is required";
				anyErrors = true;
			}
			return !anyErrors;
		}
		/// <summary>
		/// Unlike the receipt step, this returns at the first failure. The required fields depend
		/// on the expense type name: "Kilometres" needs a numeric distance, a cash advance needs
		/// only a final amount, "Other" needs a sub-type plus locale and amounts, and every other
		/// type needs locale and amounts.
		/// </summary>
		private bool ValidateAmountStep()
		{
			this.errorMessage3.IsVisible = false;
			var errorColor = (Color)Application.Current.Resources["lightRedErrorColor"];

			if (expenseTypeDropdown.SelectedItem == null) {
				ShowError3 ();				
				expenseTypeDropdownLayout.HasError = true;
				expenseTypeDropdownLayout.ErrorText = "Expense Type is required";
				return false;
			} 
			var expenseTypeName = (expenseTypeDropdown.SelectedItem as ExpenseTypeModel).Name;
			if(expenseTypeName == "Kilometres")
			{
				if(!decimal.TryParse(kilometersEntry.Text, out _))
				{
					ShowError3();
					kilometersEntryLayout.HasError = true;
					kilometersEntryLayout.ErrorText = "Kilometers are required";
					return false;
				}
			}
			else if (expenseTypeName == "Cash Advance (received)")
			{
				if(string.IsNullOrEmpty(finalAmountEntry.Text))
				{
					ShowError3();
					finalAmountEntryLayout.HasError = true;
					finalAmountEntryLayout.ErrorText = "Final Amount is required";
					return false;
				}
			}
			else if (expenseTypeName == "Other")
			{
				if (otherExpenseTypeDropdown.SelectedItem == null)
				{
					ShowError3 ();
					otherExpenseTypeDropdownLayout.HasError = true;
					otherExpenseTypeDropdownLayout.ErrorText = "Expense Type is required";
					return false;
				}
				if (!ValidateLocaleAndFinalAmount ())
				{
					return false;
				}
			}
			else if (!ValidateLocaleAndFinalAmount ()) { 
				return false;
			}
			return true;
		}
		/// <summary>
		/// A home locale needs only the final amount. A foreign locale needs both the foreign and
		/// the local amount, and each missing one is flagged before returning.
		/// </summary>
		private bool ValidateLocaleAndFinalAmount()
		{
			var errorColor = (Color)Application.Current.Resources["lightRedErrorColor"];
			if(localeDropdown.SelectedItem == null) 
			{
				ShowError3 ();
				localeDropdownLayout.HasError = true;
				localeDropdownLayout.ErrorText = "Locale is required";
				return false;
			}
			if((localeDropdown.SelectedItem as ExpenseLocaleModel).IsHomeLocale == 1)
			{
				if(string.IsNullOrEmpty(finalAmountEntry.Text))
				{
					ShowError3();
					finalAmountEntryLayout.HasError = true;
					finalAmountEntryLayout.ErrorText = "Final Amount is required";
					return false;
				}
			}
			else
			{
				if(string.IsNullOrEmpty(foreignReceiptAmountEntry.Text) || string.IsNullOrEmpty(localReceiptAmountEntry.Text)) 
				{
					ShowError3();
					if(string.IsNullOrEmpty(foreignReceiptAmountEntry.Text))
					{
						foreignReceiptAmountEntryLayout.HasError = true;
						foreignReceiptAmountEntryLayout.ErrorText = "Foreign Receipt Amount is required";
					}
					if(string.IsNullOrEmpty(localReceiptAmountEntry.Text))
					{
						localReceiptAmountEntryLayout.HasError = true;
						localReceiptAmountEntryLayout.ErrorText = "Local Receipt Amount is required";
					}
					return false;
				}
			}
			return true;
		}
		private void ShowError3()
		{
			this.errorMessage3.IsVisible = true;
			this.errorMessage3.Text = "Make sure all fields are filled out.";
		}
		/// <summary>
		/// Only the amount step is checked here. The earlier steps were validated when
		/// `NextSection` or `ChangeStep` moved past them.
		/// </summary>
		private async void CreateReport(object sender, EventArgs e)
		{
			if (ValidateAmountStep()) {
				var isNewReport = _selectedExpenseReport == null;
				var isTaxApplied = applyTaxCheckBox.IsChecked.Value;
				var localeSelected = localeDropdown.SelectedItem != null;
				var hasReceipt = _receiptFile != null;
				// Defaults to home when no locale applies (kilometres, cash advance), so
				// `totalOriginalAmount` is not sent.
				var isHomeLocale = true;
				
				if(localeSelected)
				{
					isHomeLocale = (localeDropdown.SelectedItem as ExpenseLocaleModel).IsHomeLocale == 1;
				}
				// These use `HasValue`, so a rate of 0 still sends its tax field, while the UI
				// shows fields only for rates above 0.
				var isHSTRate = false; 
				var isGSTRate = false; 
				var isPSTRate = false; 
				var isQSTRate = false;
				if(localeSelected)
				{
					isHSTRate = (localeDropdown.SelectedItem as ExpenseLocaleModel).Localtax.HasValue;
					isGSTRate = (localeDropdown.SelectedItem as ExpenseLocaleModel).Localtax2.HasValue;
					isPSTRate = (localeDropdown.SelectedItem as ExpenseLocaleModel).Localtax3.HasValue;
					isQSTRate = (localeDropdown.SelectedItem as ExpenseLocaleModel).Localtax4.HasValue;
				}
				// Foreign locales leave the final amount empty (see `LocaleSelectionChanged`), so
				// the local receipt amount becomes the total. For kilometres it holds the amount
				// computed from distance.
				var newFinalAmount = string.IsNullOrEmpty(finalAmountEntry.Text) ? localReceiptAmountEntry.Text.ToString() : finalAmountEntry.Text.ToString();
				var newKilometers = string.IsNullOrEmpty (kilometersEntry.Text) ? "0.00" : kilometersEntry.Text;
				var newTaxApplied = isTaxApplied ? "1" : "0";
				ByteArrayContent fileContent = null;
				if (hasReceipt) {
					fileContent = new ByteArrayContent (_receiptFile.Content);
				}
				// For "Other" the sub-type's id is sent, not the placeholder type's.
				var expenseTypeId = (expenseTypeDropdown.SelectedItem as ExpenseTypeModel).Name == "Other" ? (otherExpenseTypeDropdown.SelectedItem as ExpenseTypeModel).Id.ToString() : (expenseTypeDropdown.SelectedItem as ExpenseTypeModel).Id.ToString();
				var submission = new MultipartFormDataContent 
				{
					{new StringContent((dateEntry.Date.ToString())), "expenseDate" },
					{new StringContent((newFinalAmount)), "totalAmount" },
					{new StringContent((newKilometers)), "kilometer" },
					{new StringContent((descriptionEntry.Text)), "description" },
					{new StringContent((clientDropdown.SelectedItem as ClientModel).Id.ToString()), "clientId" },
					{new StringContent((paymentDropdown.SelectedItem as ExpensePaymentSourceModel).Id.ToString()), "paymentSourceId" },
					{new StringContent((newTaxApplied)), "localTaxApplied" },
					{new StringContent((expenseTypeId)), "expenseType[id]" },
				};
				if(isEdit) 
				{
					submission.Add(new StringContent((this._selectedExpense.ExpenseId.ToString())), "expenseId" );
				}
				// With no selected report the server gets a label to create one; otherwise it gets
				// the existing `reportId`.
				if(isNewReport)
				{
					submission.Add(new StringContent((expenseLblEntry.Text)), "reportLabel" );
				}
				else
				{
					submission.Add(new StringContent ((this._selectedExpenseReport.ReportId.ToString ())), "reportId");
				}
				if(hasReceipt) 
				{
					submission.Add(fileContent, "receipt", _receiptFile.Name);
				}
				if(localeSelected) 
				{
					submission.Add(new StringContent(((localeDropdown.SelectedItem as ExpenseLocaleModel).Id.ToString())), "localeId" );
					if(!isHomeLocale) {
						submission.Add(new StringContent(foreignReceiptAmountEntry.Text.ToString ()), "totalOriginalAmount");
					}
				}
				// No project sends "0" rather than leaving out `projectId`.
				if(projectDropdown.SelectedItem != null && projectDropdown.SelectedItem.ToString () != "") {
					var newProjectId = (projectDropdown.SelectedItem as SimpleProjectModel).Id.ToString ();
					submission.Add (new StringContent(newProjectId), "projectId");
				}
				else
				{
					submission.Add (new StringContent("0"), "projectId");
				}
				if(isHSTRate)
					submission.Add(new StringContent((hstEntry.Text)), "hst" );
				if(isGSTRate)
					submission.Add(new StringContent((gstEntry.Text)), "localtax2" );
				if(isPSTRate)
					submission.Add(new StringContent((pstEntry.Text)), "localtax3" );
				if(isQSTRate)
					submission.Add(new StringContent((qstEntry.Text)), "localtax4" );
				// Edits go to `UpdateExpense`. New entries go to `SubmitExpense`, whose flag tells
				// whether a new report is being created.
				string response;
				if(isEdit)
				{
					response = await ExpensesService.UpdateExpense(submission);
				}
				else if(isNewReport)
				{
					response = await ExpensesService.SubmitExpense(submission, true);
				}
				else
				{
					response = await ExpensesService.SubmitExpense(submission, false);
				}
				// Only the exact string "success" counts. Any other response text is shown as the
				// error message and the page stays open.
				if(response == "success")
				{
					if(isEdit)
						MessagingCenter.Send(this, "expense entry updated");
					else
						MessagingCenter.Send(this, "expense entry created");
					await Navigation.PopAsync();
				}
				else
				{
					errorMessage3.Text = response;
					errorMessage3.IsVisible = true;
				}
			}
		}
		
		/// <summary>
		/// Makes the tapped card the selected report and rebuilds the list so that card is
		/// highlighted. It then moves straight on to the receipt step.
		/// </summary>
		private void ExpenseReportTapped(object sender, TapEventArgs e)
		{
			_selectedExpenseReport = (sender as ExpenseReportFormGridTemplateContainer).ExpenseReport;
			DisplayExpenseReports (_expensesViewModel.GetExpenses ());
			ToggleReportStep (false);
			ToggleReceiptStep (true);
		}
		/// <summary>
		/// Backs the tax out of a tax-inclusive total. For example, rates of 5 and 8 give a total
		/// rate of 1.13, and 113 / 1.13 = 100 pre-tax. Each present rate is then applied to that
		/// base. Text that fails to parse counts as 0. An empty amount or no locale writes nothing.
		/// </summary>
		private void CalculateLocaleTax(object sender, TextChangedEventArgs e)
		{
			double finalAmount = 0;
			try 
			{
				finalAmount = double.Parse(e.NewTextValue);
			}
			catch (Exception) { }
			if (localeDropdown.SelectedItem != null && !string.IsNullOrEmpty(e.NewTextValue))
			{
				var localeModel = (localeDropdown.SelectedItem as ExpenseLocaleModel);
				double totalTaxRate = 1; //start at one so we don't divide by 0
				if(localeModel.Localtax != null)
				totalTaxRate += ((double)localeModel.Localtax / 100f);
				if(localeModel.Localtax2 != null)
				totalTaxRate += ((double)localeModel.Localtax2 / 100f);
				if(localeModel.Localtax3 != null)
				totalTaxRate += ((double)localeModel.Localtax3 / 100f);
				if(localeModel.Localtax4 != null)
				totalTaxRate += ((double)localeModel.Localtax4 / 100f);
				var adjustedAmount = finalAmount / totalTaxRate;
				// The "{0:.00}" format keeps two decimals without a forced leading digit, so 0.5
				// shows as ".50".
				if(localeModel.Localtax != null)
				hstEntry.Text = string.Format("{0:.00}", (localeModel.Localtax / 100) * adjustedAmount);
				if(localeModel.Localtax2 != null)
				gstEntry.Text = string.Format("{0:.00}", (localeModel.Localtax2 / 100) * adjustedAmount);
				if(localeModel.Localtax3 != null)
				pstEntry.Text = string.Format("{0:.00}", (localeModel.Localtax3 / 100) * adjustedAmount);
				if(localeModel.Localtax4 != null)
					qstEntry.Text = string.Format("{0:.00}", (localeModel.Localtax4 / 100) * adjustedAmount);
			}
		}
		/// <summary>
		/// Uses the rate loaded in `ExpenseTypeSelectionChanged`. For example, 120 km at a rate of
		/// 0.5 writes "60.00" into the hidden final amount that gets submitted and "$60.00" into
		/// the visible label. Non-numeric input is ignored and the previous values stay.
		/// </summary>
		private void CalculateFinalAmountByKilometers(object sender, TextChangedEventArgs e)
		{
				try 
				{
					var newAmount =  decimal.Parse(e.NewTextValue) * _kilometerCalculationRate;
					finalAmountEntry.Text = string.Format("{0:.00}", newAmount);
					finalAmountLbl.Text = string.Format ("${0:.00}", newAmount);
				}
				catch (Exception) { }
		}
	}
}
