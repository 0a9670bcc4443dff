/*
 * Lets the user pick a payer from the contacts linked to a set of charges, or add a new one.
 * InitView stores the charges' contact links in CompList and opens the Select Payer window.
 * InitialLoad either hosts a contact-entry child applet on the ContactAdd page, or preselects a
 * grid row. OnAddPayer and OnPayerSave open that entry page, then save the new contact as a link.
 * DefaultSelectRule shows the chosen contact's active cashiering alerts and closes the window with
 * its key.
 */
using System;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Comparison;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Linq;

namespace Welririx.Cashiering
{
	class RegisterContactSelectionApplet : ChildVisualApplet
	{

		/// <summary>
		/// CompList IDs; the two properties below look up and cache the components stored under
		/// them.
		/// </summary>
		private static string _CL_ContactCollection = "ContactCollection";
		private static string _CL_Contact = "Contact";
		private const string IDC_CONTACT_GRID = "gcContactGrid";

		private IChargeContactLinkCollection _ContactCollection;
		private Welririx.Resources.IContact _Contact;

		/// <summary>
		/// An "as" cast yields null for a missing or mismatched entry, and since null is not cached
		/// the next get looks again.
		/// </summary>
		protected IChargeContactLinkCollection oContacts
		{
			get
			{
				if (_ContactCollection == null)
					_ContactCollection = CompList.GetByID(_CL_ContactCollection) as IChargeContactLinkCollection;
				return _ContactCollection;
			}
			set { _ContactCollection = value; }
		}

		protected Welririx.Resources.IContact oContact
		{
			get
			{
				if (_Contact == null)
					_Contact = CompList.GetByID(_CL_Contact) as IContact;
				return _Contact;
			}
			set { _Contact = value; }
		}

		/// <summary>
		/// Registers the Contact component that oContact resolves.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result res = Result.Success;
			res += base.SetDefaultValues();
			CompList.Add("Welririx.Resources.Contact", _CL_Contact);
			return res;
		}

		#region Views
		/// <summary>
		/// Links are stored before the 800x500 window opens.
		/// </summary>
		public Result InitView(IChargeCollection Charges)
		{
			Result res = Result.Success;
			res += this.RefreshPayers(Charges);

			res += OpenModalWindow(PagePath + "/Applets/Contacts/SelectPayer.aspx", 800, 500, "Select Payer");
			return res;
		}

		protected override Result InitialLoad()
		{
			Result res = Result.Success;
			res += base.InitialLoad();
			Page page = this.Page;
			// Any existing contact-control child is removed before adding it again, so only one is
			// hosted in uccContactSwap.
			if (page.ViewPage.Contains("ContactAdd.aspx"))
			{
				string moniker = "Welririx.Resources.ContactControlApplet";
				string controlId = "Contact.ContactKey";
				VisualDelegate del = FindChild(moniker);
				if (del != null)
					RemoveChild(del.AppletID);
				res += AddChildAppletEx(null, moniker, "uccContactSwap", controlId, new object[] { false, false });
			}
			else
			{

				int contactkey = 0;

				// With this license a row is preselected only when exactly one link is the
				// responsible account holder; zero or two leave the key at 0.
				if (this.oContacts.UserInfo.HasLicense("CDR Billing"))
				{
					if (oContacts.Cast<IChargeContactLink>().Count(x => x.IsRespAccountHolder) == 1)
					{
						var record = oContacts.Cast<IChargeContactLink>().FirstOrDefault(x => x.IsRespAccountHolder);
						if (record != null)
						{
							contactkey = record.Contact.ContactKey;
						}
					}
				}

				// Without the license the last link whose Position is "Primary" wins, because each
				// match overwrites the key.
				foreach (IChargeContactLink link in oContacts)
				{
					if (!this.oContacts.UserInfo.HasLicense("CDR Billing"))
					{
						if (link.Contact.Position == "Primary")
							contactkey = link.Contact.ContactKey;
					}

				}
				// Find the gcContactsGrid
				if (contactkey > 0)
				{
					Welririx.UI.Web.Controls.Grid g = this.FindControl(IDC_CONTACT_GRID) as Grid;
					res += g.State.SelectRowByKey(contactkey, true);
				}
			}
			return res;
		}


		public Result OnAddPayer()
		{
			Result res = Result.Success;
			res = OpenModalWindow(PagePath + "/Applets/Contacts/ContactAdd.aspx", 800, 336, "Add Payer");
			return res;
		}

		public Result OnPayerSave()
		{
			Result res = Result.Success;
			res = CallContactOnClose();
			// Contact keys of 0 and 1 are rejected, as is any warning result from validation.
			if ((res.IsSuccess) && (res.Severity == ResultSeverity.OK) && oContact.ContactKey > 1)
			{
				IChargeContactLink contactLink = NewComponent<IChargeContactLink>();
				if (contactLink != null)
				{
					contactLink.Contact = oContact;
					res += oContact.LoadByKey();
					res += oContacts.AddUnique(contactLink);
					// Closes the window and passes the name of the RefreshPayersGrid method.
					res += this.CloseModalView("RefreshPayersGrid");
				}
			}
			return res;
		}

		public Result RefreshPayers(IChargeCollection Charges)
		{
			Result res = Result.Success;
			Welririx.Cashiering.IChargeContactLinkCollection linkCollection = null;
			res = Charges.GetChargeContacts(out linkCollection);
			if ((res.IsSuccess) && (linkCollection != null))
				CompList.Add(linkCollection, _CL_ContactCollection);
			return res;
		}

		public Result RefreshPayersGrid()
		{
			Result res = Result.Success;
			GridState gridState = (GridState)this.GetControlValueContaining(IDC_CONTACT_GRID);
			if (gridState != null)
				res = gridState.Refresh(true);
			return res;
		}

		/// <summary>
		/// Handles only the first child with this moniker and runs its OnValidate. A failure, an
		/// error, or an empty Bind stops here; otherwise the child's PrimaryKey is written to the
		/// bound property.
		/// </summary>
		private Result CallContactOnClose()
		{
			string delegatetype;
			Result res = Result.Success;
			delegatetype = "Welririx.Resources.ContactControlApplet";
			if (ChildDelegates.Count > 0)
			{
				foreach (VisualDelegate del in ChildDelegates)
				{
					if ((del != null) && (del.Moniker.CompareTo(delegatetype) == 0))
					{
						res = VisualApplet.CallEventProc(
							del.AppletID,
							del.Moniker,
							"OnValidate",
							this.VContext.Data,
							null,
							this.VContext.Page,
							null);
						if ((res.HasFailed) ||
							(res.Severity == ResultSeverity.Error) ||
							(del.Bind == null) ||
							(del.Bind.Length <= 0))
							break;
						this.SetComponentProperty(
							del.Bind,
							GetDelegateProperty(del, "PrimaryKey"));
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Passes "SetPayer", which only returns success.
		/// </summary>
		public Result OnContactClose()
		{
			Result res = Result.Success;
			res += CloseModalView(
				"SetPayer");
			return res;
		}

		public Result SetPayer()
		{
			Result res = Result.Success;
			return res;
		}
		#endregion

		#region Rules
		public override Result DefaultCloseRule()
		{
			Result res = Result.Success;
			res += CloseModalView(1);
			return res;
		}

		public override Result DefaultSelectRule()
		{
			Result res = Result.Success;
			IIdentityAlertCollection oHoldings = ServerApplication.NewComponent<IIdentityAlertCollection>();
			IContact oPayContact = ServerApplication.NewComponent<IContact>();

			GridState state = (GridState)this.GetControlValueContaining(IDC_CONTACT_GRID);
			if (state != null)
			{
				string zErrorKey = NullDefault.StringDefault;
				int contactKey = Converter.CastToInt(state.SelectedKey);
				// A selected key must be greater than 1, and the loaded contact's identity key
				// must be greater than 1.
				if (contactKey > 1)
				{
					oPayContact.ContactKey = contactKey;
					res += oPayContact.LoadByKey();

					if (res.IsSuccess && oPayContact.Identity.IdentityKey > 1)
					{
						DBOperativeCollection dboc = new DBOperativeCollection();
						dboc.Add(new IDOperativeByCommonID("Resources", "IdentityAlert.Identity.IdentityKey", ComparisonOperator.Equal, oPayContact.Identity.IdentityKey));

						oHoldings.Load(dboc);

						if (oHoldings.Count > 0)
						{
							System.Text.StringBuilder sb = new System.Text.StringBuilder();
							foreach (IIdentityAlert holding in oHoldings)
							{
								// Check if alert record is enabled or not.
								if ((holding.EffectiveDate != NullDefault.DateTimeDefault && holding.EffectiveDate > DateTime.Today) ||
									(holding.ExpireDate != NullDefault.DateTimeDefault && holding.ExpireDate < DateTime.Today))
									continue;

								if (holding.AlertDefinition.IsDisplayedFromCashiering == false)
									continue;

								string msgText = holding.AlertDefinition.Text;
								if (holding.AppendedAlertText != string.Empty)
									msgText += " " + holding.AppendedAlertText;

								// Each alert becomes its text, then any appended text after a
								// space, then its comments, with a blank line after.
								sb.Append(msgText + "\n");
								sb.Append(holding.Comments + "\n\n");
							}
							// The box opens only if some alert produced non-blank text.
							if (sb.ToString().Trim().Length > 0)
							{
								res += OpenMessageBox(sb.ToString(), Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Question);
							}
						}
						// The window closes with the contact key whether or not alerts were shown.
						res += CloseModalView(contactKey);
					}
					else
					{
						zErrorKey = ServerApplication.Strings.LoadLocalString("InvalidIdentity", this);
						res += OpenMessageBox(zErrorKey, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Error);
					}
				}
				else
				{
					zErrorKey = ServerApplication.Strings.LoadLocalString("NoGridSelection", this);
					res += OpenMessageBox(zErrorKey, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Error);
				}
			}
			return res;

		}
		#endregion

	}
}
