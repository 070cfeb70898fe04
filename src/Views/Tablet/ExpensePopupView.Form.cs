/*
 * Drives the expense popup form: it switches fields on and off, captures a receipt image, checks
 * each step and fills tax and mileage amounts as the user types. It also loads a saved expense for
 * editing and sends the finished form. Picked or photographed receipts go into _receiptFile.
 * ViewImage prefers that over _receiptFileUrl, which PopulateForm sets. PopulateForm also sets
 * _selectedExpense and _selectedExpenseReport, so CreateReport can send an update through the same
 * path as a new expense. CreateReport builds one multipart request from the controls and those
 * fields, sends it through ExpensesService, then broadcasts a MessagingCenter message and closes
 * the popup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MR.Gestures;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.ViewModels.Tablet;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.XForms.ComboBox.SelectionChangedEventArgs;

namespace QuataTix.Views.Tablet {
	public partial class ExpensePopupView {

		#region Toggle / Fee / Distance Calculation

		/// <summary>
		/// Checking the box greys out and locks all four tax entries; unchecking unlocks them with
		/// the normal field colour. Either way the taxes are then recalculated from the current
		/// final amount.
		/// </summary>
		private void ToggleSalesTax (object sender, StateChangedEventArgs e) {
			if (e.IsChecked.Value) {
				hstEntry.IsEnabled = false;
				hstEntryLayout.ContainerBackgroundColor = Color.FromHex ( "#CFCFCF" );
				gstEntry.IsEnabled = false;
				gstEntryLayout.ContainerBackgroundColor = Color.FromHex ( "#CFCFCF" );
				pstEntry.IsEnabled = false;
				pstEntryLayout.ContainerBackgroundColor = Color.FromHex ( "#CFCFCF" );
				qstEntry.IsEnabled = false;
				qstEntryLayout.ContainerBackgroundColor = Color.FromHex ( "#CFCFCF" );
			} else {
				hstEntry.IsEnabled = true;
				hstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources[ "formFieldGreen" ];
				gstEntry.IsEnabled = true;
				gstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources[ "formFieldGreen" ];
				pstEntry.IsEnabled = true;
				pstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources[ "formFieldGreen" ];
				qstEntry.IsEnabled = true;
				qstEntryLayout.ContainerBackgroundColor = (Color)Application.Current.Resources[ "formFieldGreen" ];
			}

			// A synthetic text-change event with the same old and new text reruns the tax split
			// without any keystroke. It only rewrites the tax fields when a locale is selected and
			// the final amount is not empty.
			CalculateLocaleTax ( new object(), new TextChangedEventArgs ( finalAmountEntry.Text, finalAmountEntry.Text ) );
		}

		/// <summary>
		/// The two named types have no description to show, so nothing is changed for them. The
		/// container keeps whatever visibility and text it already had.
		/// </summary>
		private void PopulateExpenseTypeDescription (ExpenseTypeModel expenseType) {

			if (expenseType.Name != "Cash Advance (received)" && expenseType.Name != "Other") {
				expenseTypeDescriptionContainer.IsVisible = true;
				expenseTypeDescription.Text = expenseType.Description;
				glAccount.Text = expenseType.GlAccountCode;
			}
		}

		private void OtherExpenseTypeSelectionChanged (object sender, SelectionChangedEventArgs e) {

			ExpenseTypeModel selectedExpenseType = e.Value as ExpenseTypeModel;
			PopulateExpenseTypeDescription ( selectedExpenseType );
		}

		/// <summary>
		/// Disabling also clears the selection, so a later submit sends projectId "0". Enabling
		/// keeps any existing selection and only restores the colour and prompt.
		/// </summary>
		private void ToggleProjectDropDown (bool enable) {

			if (!enable) {
				projectDropdown.SelectedItem = null;
				projectDropdown.IsEnabled = false;
				projectDropdown.BackgroundColor = Color.FromHex ( "#CFCFCF" );
				projectDropdown.Watermark = "-";
				return;
			}

			projectDropdown.IsEnabled = true;
			projectDropdown.BackgroundColor = (Color)Application.Current.Resources[ "formFieldGreen" ];
			projectDropdown.Watermark = "Select a project";
			return;
		}

		/// <summary>
		/// The selection is read from the dropdown rather than the event. A null selection locks
		/// the project list. Any client loads that client's projects through the view model, and
		/// that call is not awaited here, unlike in PopulateForm.
		/// </summary>
		private void ClientDropDownSelectionChanged (object sender, SelectionChangedEventArgs e) {
			ClientModel selectedClient = clientDropdown.SelectedItem as ClientModel;

			if (selectedClient != null) {
				ToggleProjectDropDown ( true );
				_viewModel.SetClientProjectOptions ( selectedClient.Id );
			} else {
				ToggleProjectDropDown ( false );
			}

		}

		#endregion

		#region File Picking Methods

		/// <summary>
		/// Returns without change when no photo comes back, so an earlier receipt stays in place.
		/// The picker is asked for a custom-sized copy (40) rather than the full image.
		/// </summary>
		public async Task PickImageAsync () {
			// Get the file from the picker.
			var mediaItem = await CrossMedia.Current.PickPhotoAsync (new PickMediaOptions {
				PhotoSize = PhotoSize.Custom,
				CustomPhotoSize = 40
			});

			if (mediaItem == null)
				return;

			SetReceiptFile (mediaItem.GetStream ());
		}

		/// <summary>
		/// Takes ownership of the stream: it copies all bytes into memory and then disposes it, so
		/// callers must not reuse it. The name is always "Receipt.jpg" whatever the source format.
		/// Setting _receiptFile makes ViewImage show these bytes and CreateReport attach them.
		/// </summary>
		public void SetReceiptFile (Stream stream) {
			using (MemoryStream memory = new MemoryStream ()) {
				stream.CopyTo ( memory );
				_receiptFile = new ReceiptFileModel {
					Name = "Receipt.jpg",
					Content = memory.ToArray ()
				};

				stream.Dispose ();
			}

			viewImageLbl.IsVisible = true;
		}

		private async void ChooseFile (object sender, EventArgs e) {
			await PickImageAsync ();
		}

		/// <summary>
		/// Local bytes win over the server URL, so a new receipt is shown while editing even when
		/// the saved expense already has one. The push is started but not awaited.
		/// </summary>
		private void ViewImage (object sender, TapEventArgs e) {
			if (_receiptFile != null) {

				PopupNavigation.PushAsync (new ImagePopupView (_receiptFile.Content));
			} else {
				PopupNavigation.PushAsync (new ImagePopupView (_receiptFileUrl));
			}
		}

		private async void TakePictureWithCameraAsync (object sender, EventArgs e) {

			// Get the image with the camera
			MediaFile photo = null;

			// Any exception from the camera is swallowed, so photo stays null and the current
			// receipt is left as it is.
			try {
				photo = await CrossMedia.Current.TakePhotoAsync (new StoreCameraMediaOptions {
					DefaultCamera = CameraDevice.Rear
				});
			} catch (Exception) { }

			if (photo != null) {
				SetReceiptFile (photo.GetStream ());
			}
		}

		#endregion

		#region Report Popup Flows / UI Methods

		//===================================================================================
		// Submit Expense Step 1
		//===================================================================================
		private bool ValidateReportStep () {
			// The report warning is shown whenever no report is picked, even if a label is typed
			// and the step passes.
			if (_selectedExpenseReport == null) {
				errorMessage1_2.IsVisible = true;
			}

			// Fails only when there is neither an existing report nor a new label. A typed label
			// with no report leads CreateReport to create a new report.
			if (string.IsNullOrEmpty ( expenseLblEntry.Text ) && _selectedExpenseReport == null) {
				errorMessage1.IsVisible = true;
				expenseLblEntryLayout.ContainerBackgroundColor = Color.FromHex ( "#FFA2A2" );
				return false;
			}

			return true;
		}
		//===================================================================================

		//===================================================================================
		// Submit Expense Step 2
		//===================================================================================
		private bool ValidateReceiptStep () {
			// The message is hidden first so a passing retry clears it. Red field colours from an
			// earlier failure are not reset here.
			errorMessage2.IsVisible = false;

			var clientDropdownHasNoValue = clientDropdown.SelectedItem == null ? true : false;
			var dateEntryHasNoValue = dateEntry.Date == null ? true : false;
			var descriptionEntryHasNoValue = string.IsNullOrEmpty ( descriptionEntry.Text ) ? true : false;
			var paymentDropdownHasNoValue = paymentDropdown.SelectedItem == null ? true : false;

			// All four checks run before this test, so every missing field turns red in one pass,
			// not just the first.
			if (clientDropdownHasNoValue || dateEntryHasNoValue || descriptionEntryHasNoValue || paymentDropdownHasNoValue) {
				var formFieldRed = (Color)Application.Current.Resources[ "lightRedErrorColor" ];
				errorMessage2.IsVisible = true;
				errorMessage2.Text = "Make sure all required fields are filled out.";
				if (clientDropdownHasNoValue) {
					clientDropdown.BackgroundColor = formFieldRed;
				}

				if (dateEntryHasNoValue) {
					dateEntryLayout.ContainerBackgroundColor = formFieldRed;
				}

				if (descriptionEntryHasNoValue) {
					descriptionEntry.BackgroundColor = formFieldRed;
				}

				if (paymentDropdownHasNoValue) {
					paymentDropdown.BackgroundColor = formFieldRed;
				}
				return false;
			}

			return true;
		}
		//===================================================================================

		//===================================================================================
		// Submit Expense Step 3
		//===================================================================================
		private bool ValidateAmountStep () {
			errorMessage3.IsVisible = false;
			var formFieldRed = (Color)Application.Current.Resources[ "lightRedErrorColor" ];
			// The checks stop at the first failure, so only one field is highlighted per attempt.
			if (expenseTypeDropdown.SelectedItem == null) {
				ShowError3 ();
				expenseTypeDropdown.BackgroundColor = formFieldRed;
				return false;
			}

			var expenseType = expenseTypeDropdown.SelectedItem as ExpenseTypeModel;
			// Kilometres needs only a distance that parses as a decimal, because the amount is
			// computed from it. A cash advance needs only a typed amount. Other needs a sub-type
			// plus the locale checks. Every other type goes straight to the locale checks.
			if (expenseType.Name == "Kilometres") {
				if (!decimal.TryParse ( kilometersEntry.Text, out _ )) {
					ShowError3 ();
					kilometersEntryLayout.ContainerBackgroundColor = formFieldRed;
					return false;
				}
			} else if (expenseType.Name == "Cash Advance (received)") {
				if (string.IsNullOrEmpty ( finalAmountEntry.Text )) {
					ShowError3 ();
					finalAmountEntryLayout.ContainerBackgroundColor = formFieldRed;
					return false;
				}
			} else if (expenseType.Name == "Other") {
				if (otherExpenseTypeDropdown.SelectedItem == null) {
					ShowError3 ();
					otherExpenseTypeDropdown.BackgroundColor = formFieldRed;
					return false;
				}

				if (!ValidateLocaleAndFinalAmount ()) {
					return false;
				}
			} else if (!ValidateLocaleAndFinalAmount ()) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the same error text and colour as ValidateAmountStep and returns at the first
		/// failing group.
		/// </summary>
		private bool ValidateLocaleAndFinalAmount () {
			var formFieldRed = (Color)Application.Current.Resources[ "lightRedErrorColor" ];
			if (localeDropdown.SelectedItem == null) {
				ShowError3 ();
				localeDropdown.BackgroundColor = formFieldRed;
				return false;
			}

			var localeSelected = localeDropdown.SelectedItem as ExpenseLocaleModel;

			// A home locale needs only the final amount. A foreign locale needs both the foreign
			// and the local amount, and both empty fields turn red together.
			if (localeSelected.IsHomeLocale == 1) {
				if (string.IsNullOrEmpty ( finalAmountEntry.Text )) {
					ShowError3 ();
					finalAmountEntryLayout.ContainerBackgroundColor = formFieldRed;
					return false;
				}
			} else {
				var foreignHasNoValue = string.IsNullOrEmpty ( foreignReceiptAmountEntry.Text );
				var localHasNoValue = string.IsNullOrEmpty ( localReceiptAmountEntry.Text );
				if (foreignHasNoValue || localHasNoValue) {
					ShowError3 ();
					if (string.IsNullOrEmpty ( foreignReceiptAmountEntry.Text )) {
						foreignReceiptAmountEntryLayout.ContainerBackgroundColor = formFieldRed;
					}
					if (string.IsNullOrEmpty ( localReceiptAmountEntry.Text )) {
						localReceiptAmountEntryLayout.ContainerBackgroundColor = formFieldRed;
					}
					return false;
				}
			}
			return true;
		}

		private void ShowError3 () {
			errorMessage3.IsVisible = true;
			errorMessage3.Text = "Make sure all fields are filled out.";
		}

		//===================================================================================
		// Create Expense Method
		//===================================================================================
		private async void CreateReport (object sender, EventArgs e) {
			// Only the amount step is checked here. The report and receipt steps have their own
			// validators.
			if (ValidateAmountStep ()) {
				// No chosen report means a new report is created from the typed label.
				// PopulateForm always sets a report, so an edit never takes this path.
				var createNewExpense = _selectedExpenseReport == null ? true : false;
				var localTaxApplied = applyTaxCheckBox.IsChecked.Value;
				var localeExists = localeDropdown.SelectedItem != null;
				var receiptFileExists = _receiptFile != null;

				// Defaults to home when no locale is picked (Kilometres or cash advance), so
				// totalOriginalAmount is left out.
				var localeIsHomeLocale = true;
				if (localeExists) {
					localeIsHomeLocale = ( localeDropdown.SelectedItem as ExpenseLocaleModel ).IsHomeLocale == 1;
				}

				var hstAdded = false;
				var localtax2Added = false;
				var localtax3Added = false;
				var localtax4Added = false;

				// A tax field is sent only when the chosen locale defines that rate. The locale's
				// Localtax goes out under the name "hst".
				if (localeExists) {
					hstAdded = ( localeDropdown.SelectedItem as ExpenseLocaleModel ).Localtax.HasValue;
					localtax2Added = ( localeDropdown.SelectedItem as ExpenseLocaleModel ).Localtax2.HasValue;
					localtax3Added = ( localeDropdown.SelectedItem as ExpenseLocaleModel ).Localtax3.HasValue;
					localtax4Added = ( localeDropdown.SelectedItem as ExpenseLocaleModel ).Localtax4.HasValue;
				}

				// An empty final amount means a foreign locale, so the local receipt amount is
				// sent as the total. For example, final "" and local "85.20" sends totalAmount
				// "85.20".
				var expenseAmountString = string.IsNullOrEmpty ( finalAmountEntry.Text ) ? localReceiptAmountEntry.Text.ToString () : finalAmountEntry.Text.ToString ();
				var kilometerCalcString = string.IsNullOrEmpty ( kilometersEntry.Text ) ? "0.00" : kilometersEntry.Text;
				var localTaxAppliedString = localTaxApplied ? "1" : "0";
				ByteArrayContent fileStream = null;

				if (receiptFileExists) {
					fileStream = new ByteArrayContent ( _receiptFile.Content );
				}

				// For "Other" the id of the sub-type from the second dropdown is sent in place of
				// the Other entry itself.
				var expenseType = ( expenseTypeDropdown.SelectedItem as ExpenseTypeModel ).Name == "Other" ? ( otherExpenseTypeDropdown.SelectedItem as ExpenseTypeModel ).Id.ToString () : ( expenseTypeDropdown.SelectedItem as ExpenseTypeModel ).Id.ToString ();


				var multipartContent = new MultipartFormDataContent {
					 { new StringContent (dateEntry.Date.ToString()), "expenseDate" },
					 { new StringContent (expenseAmountString), "totalAmount" },
					 { new StringContent (kilometerCalcString), "kilometer" },
					 { new StringContent (descriptionEntry.Text), "description" },
					 { new StringContent ((clientDropdown.SelectedItem as ClientModel).Id.ToString ()), "clientId" },
					 { new StringContent ((paymentDropdown.SelectedItem as ExpensePaymentSourceModel).Id.ToString ()), "paymentSourceId" },
					 { new StringContent (localTaxAppliedString), "localTaxApplied" },
					 { new StringContent (expenseType), "expenseType[id]" }
				};

				// Edits carry expenseId so the service updates the existing record.
				if (isEdit) {
					multipartContent.Add ( new StringContent ( _selectedExpense.ExpenseId.ToString () ), "expenseId" );
				}

				if (createNewExpense) {
					multipartContent.Add ( new StringContent ( expenseLblEntry.Text ), "reportLabel" );
				} else {
					multipartContent.Add ( new StringContent ( _selectedExpenseReport.ReportId.ToString () ), "reportId" );
				}



				if (receiptFileExists) {
					multipartContent.Add ( fileStream, "receipt", _receiptFile.Name );
				}

				if (localeExists) {
					multipartContent.Add ( new StringContent ( ( localeDropdown.SelectedItem as ExpenseLocaleModel ).Id.ToString () ), "localeId" );

					if (!localeIsHomeLocale) {
						multipartContent.Add ( new StringContent ( foreignReceiptAmountEntry.Text ), "totalOriginalAmount" );
					}
				}

				// No project, or one whose text is empty, is sent as projectId "0".
				if (projectDropdown.SelectedItem != null && projectDropdown.SelectedItem.ToString () != "") {
					multipartContent.Add ( new StringContent ( ( projectDropdown.SelectedItem as SimpleProjectModel ).Id.ToString () ), "projectId" );
				} else {
					multipartContent.Add ( new StringContent ( "0" ), "projectId" );
				}

				if (hstAdded) {
					multipartContent.Add ( new StringContent ( hstEntry.Text ), "hst" );
				}

				if (localtax2Added) {
					multipartContent.Add ( new StringContent ( gstEntry.Text ), "localtax2" );
				}

				if (localtax3Added) {
					multipartContent.Add ( new StringContent ( pstEntry.Text ), "localtax3" );
				}

				if (localtax4Added) {
					multipartContent.Add ( new StringContent ( qstEntry.Text ), "localtax4" );
				}

				// Edit uses UpdateExpense. Otherwise the flag tells SubmitExpense whether the
				// request carries a new report label (true) or an existing reportId (false).
				string multipartResponse;
				if (isEdit) {
					multipartResponse = await ExpensesService.UpdateExpense ( multipartContent );
				} else if (createNewExpense) {
					multipartResponse = await ExpensesService.SubmitExpense ( multipartContent, true );
				} else {
					multipartResponse = await ExpensesService.SubmitExpense ( multipartContent, false );
				}

				// Only the exact text "success" counts as success. Any other reply is shown as the
				// step-3 error and the popup stays open.
				if (multipartResponse == "success") {
					if (isEdit) {
						// The sender is this popup. Other listeners tell an edit from a new entry
						// by the message text alone.
						MessagingCenter.Send ( this, "expense entry updated" );
					} else {
						MessagingCenter.Send ( this, "expense entry created" );
					}
					await PopupNavigation.PopAsync ( true );
				} else {
					errorMessage3.Text = multipartResponse;
					errorMessage3.IsVisible = true;
				}
			}

		}
		#endregion
		//===================================================================================


		private void ExpenseReportTapped (object sender, TapEventArgs e) {
			// The sender must be the report grid template, whose ExpenseReport becomes the target
			// report. The report list is then redrawn and the form moves from the report step to
			// the receipt step.
			_selectedExpenseReport = ( sender as ExpenseReportFormGridTemplateContainer ).ExpenseReport;
			DisplayExpenseReports ( _expensesViewModel.GetExpenses () );
			ToggleReportStep ( false );
			ToggleReceiptStep ( true );
		}

		#region Fees & Distance Calculations

		/// <summary>
		/// Treats the final amount as tax-included. It divides by 1 plus the sum of all defined
		/// rates to get the pre-tax base, then writes each rate times that base into its entry.
		/// Example: Localtax2 5 and Localtax3 7 with final 112.00 gives calculator 1.12 and base
		/// 100, so gst shows "5.00" and pst "7.00".
		/// </summary>
		private void CalculateLocaleTax (object sender, TextChangedEventArgs e) {
			var finalAmountDouble = (double)0;
			try {
				// Text that does not parse leaves the amount at 0, so every defined tax shows as
				// ".00".
				finalAmountDouble = double.Parse ( e.NewTextValue );
			} catch (Exception) { }

			if (localeDropdown.SelectedItem != null && !string.IsNullOrEmpty ( e.NewTextValue )) {
				var selectedLocale = localeDropdown.SelectedItem as ExpenseLocaleModel;


				var calculator = 1.0;
				if (selectedLocale.Localtax != null)
					calculator += (double)( selectedLocale.Localtax / 100 );

				if (selectedLocale.Localtax2 != null)
					calculator += (double)( selectedLocale.Localtax2 / 100 );

				if (selectedLocale.Localtax3 != null)
					calculator += (double)( selectedLocale.Localtax3 / 100 );

				if (selectedLocale.Localtax4 != null)
					calculator += (double)( selectedLocale.Localtax4 / 100 );

				var preTaxAmount = finalAmountDouble / calculator;

				if (selectedLocale.Localtax != null) {
					var taxRate = ( selectedLocale.Localtax / 100 );
					var localTax = ( taxRate * preTaxAmount );
					// The format ".00" has no integer placeholder, so values under 1 show without
					// a leading zero (0.5 becomes ".50"). Entries for rates the locale lacks keep
					// their earlier text.
					hstEntry.Text = string.Format ( "{0:.00}", localTax );
				}

				if (selectedLocale.Localtax2 != null) {
					var taxRate2 = ( selectedLocale.Localtax2 / 100 );
					var localTax2 = ( taxRate2 * preTaxAmount );
					gstEntry.Text = string.Format ( "{0:.00}", localTax2 );
				}

				if (selectedLocale.Localtax3 != null) {
					var taxRate3 = ( selectedLocale.Localtax3 / 100 );
					var localTax3 = ( taxRate3 * preTaxAmount );
					pstEntry.Text = string.Format ( "{0:.00}", localTax3 );
				}

				if (selectedLocale.Localtax4 != null) {
					var taxRate4 = ( selectedLocale.Localtax4 / 100 );
					var localTax4 = ( taxRate4 * preTaxAmount );
					qstEntry.Text = string.Format ( "{0:.00}", localTax4 );
				}
			}
		}

		/// <summary>
		/// Final amount is distance times _kilometerCalculationRate, written to both the entry and
		/// the "$" label. For example, 12.5 km at 0.58 gives "7.25" and "$7.25". Text that does not
		/// parse leaves both as they were.
		/// </summary>
		private void CalculateFinalAmountByKilometers (object sender, TextChangedEventArgs e) {
			try {
				decimal finalAmount = decimal.Parse ( e.NewTextValue ) * _kilometerCalculationRate;
				finalAmountEntry.Text = string.Format ( "{0:.00}", finalAmount );
				finalAmountLbl.Text = string.Format ( "${0:.00}", finalAmount );
			} catch (Exception) { }
		}

		#endregion

		/// <summary>
		/// Fills the form for an edit. It also sets _selectedExpense, which CreateReport reads for
		/// expenseId, and _selectedExpenseReport, so the update is sent with the existing reportId.
		/// </summary>
		private async void PopulateForm (int expenseId) {
			_selectedExpense = await ExpensesService.GetExpense ( expenseId );
			// A saved receipt is shown from the server by joining the active environment's upload
			// base with the stored path. _receiptFile stays null until the user picks a new image.
			if (_selectedExpense.FileReceipt != null) {
				viewImageLbl.IsVisible = true;
				_receiptFileUrl = Constants.GenerateFileUploadsUrl ( SxAppConfig.ActiveUser.Environment ) + _selectedExpense.FileReceiptPath;
			}

			_selectedExpenseReport = new ExpenseReportModel {
				ReportId = _selectedExpense.ReportId.Value
			};

			clientDropdown.SelectedItem = _viewModel.ClientOptions.Where ( x => x.Id == _selectedExpense.ClientId ).FirstOrDefault ();
			// The client's projects are loaded and awaited first, so the saved project can be
			// found in the list before it is selected.
			if (_selectedExpense.ProjectId.HasValue) {
				await _viewModel.SetClientProjectOptions ( _selectedExpense.ClientId );
				projectDropdown.SelectedItem = _viewModel.ClientProjectOptions.Where ( x => x.Id == _selectedExpense.ProjectId ).FirstOrDefault ();
			}
			dateEntry.Date = _selectedExpense.ExpenseDate;
			descriptionEntry.Text = _selectedExpense.Description;
			paymentDropdown.SelectedItem = _viewModel.PaymentSourceOptions.Where ( x => x.Id == _selectedExpense.PaymentSourceId ).FirstOrDefault ();
			expenseTypeDropdown.SelectedItem = _viewModel.ExpenseTypeOptions.Where ( x => x.Id == _selectedExpense.ExpenseType.Id ).FirstOrDefault ();

			// The type decides which amount fields are filled, matching the branches in
			// ValidateAmountStep.
			if (_selectedExpense.ExpenseType.Name == "Kilometres") {
				kilometersEntry.Text = _selectedExpense.Kilometer.ToString ();
				finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString ();
				finalAmountLbl.Text = string.Format ( "${0:.00}", _selectedExpense.TotalAmount );
			} else if (_selectedExpense.ExpenseType.Name == "Cash Advance (received)") {
				finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString ();
			} else if (_selectedExpense.ExpenseType.Enabled == 2) {
				expenseTypeDropdown.SelectedItem = _viewModel.ExpenseTypeOptions.Where ( x => x.Name == "Other" ).FirstOrDefault ();
				otherExpenseTypeDropdown.SelectedItem = _viewModel.OtherExpenseTypeOptions.Where ( x => x.Id == _selectedExpense.ExpenseType.Id ).FirstOrDefault ();
				PopulateLocaleAndAmountFields ();
			} else {
				PopulateLocaleAndAmountFields ();
			}

			DisplayExpenseReports ( _expensesViewModel.GetExpenses () );

		}

		/// <summary>
		/// The locale lookup is repeated here, so an expense whose LocaleId is not in the options
		/// would fail on the IsHomeLocale read.
		/// </summary>
		private void PopulateLocaleAndAmountFields () {
			localeDropdown.SelectedItem = _viewModel.ExpenseLocaleOptions.Where ( x => x.Id == _selectedExpense.LocaleId ).FirstOrDefault ();

			if (_viewModel.ExpenseLocaleOptions.Where ( x => x.Id == _selectedExpense.LocaleId ).FirstOrDefault ().IsHomeLocale == 1) {
				// With tax applied only the total is restored. When tax was not applied the box is
				// unchecked first, and the stored tax values are written last, so they are what
				// remain in the fields.
				if (_selectedExpense.LocalTaxApplied == 1) {
					finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString ();
				} else {
					applyTaxCheckBox.IsChecked = false;
					finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString ();
					if (_selectedExpense.Hst != null) {
						hstEntry.Text = _selectedExpense.Hst.ToString ();
					}

					if (_selectedExpense.Localtax2 != null) {
						gstEntry.Text = _selectedExpense.Localtax2.ToString ();
					}

					if (_selectedExpense.Localtax3 != null) {
						pstEntry.Text = _selectedExpense.Localtax3.ToString ();
					}

					if (_selectedExpense.Localtax4 != null) {
						qstEntry.Text = _selectedExpense.Localtax4.ToString ();
					}
				}
			} else {
				// For a foreign locale the total saved earlier is the local amount, so it goes
				// back into the local entry beside the original foreign amount.
				foreignReceiptAmountEntry.Text = _selectedExpense.TotalOriginalAmount.ToString ();
				localReceiptAmountEntry.Text = _selectedExpense.TotalAmount.ToString ();
			}

		}
	}
}
