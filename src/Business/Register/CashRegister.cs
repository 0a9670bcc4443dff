// Cash registers, their tender and hardware setups, register groups and the scanner formula.
using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.Cashiering
{
    /// <summary>
    /// A register's settings. Each related setup is fetched and stored by GetRelated under the
    /// property's own name.
    /// </summary>
    public class CashRegister : Component, ICashRegister
    {
        public int CashRegisterKey { get; set; }
        public string RegisterID { get; set; }
        public string MachineName { get; set; }
        public string CPUSerial { get; set; }
        public string MacID { get; set; }
        public int ReceiptCopies { get; set; }
        public bool IsShowReceiptApplet { get; set; }
        public bool IsPrintSignatureSlip { get; set; }
        public bool IsEndorseCheck { get; set; }
        public bool IsValidateMachineName { get; set; }
        public IRegisterGroupSetup RegisterGroupSetupKey { get { return GetRelated<IRegisterGroupSetup>("RegisterGroupSetupKey"); } set { SetRelated("RegisterGroupSetupKey", value); } }
        public IRegisterTenderSetup CashSetup { get { return GetRelated<IRegisterTenderSetup>("CashSetup"); } set { SetRelated("CashSetup", value); } }
        public IRegisterTenderSetup CheckSetup { get { return GetRelated<IRegisterTenderSetup>("CheckSetup"); } set { SetRelated("CheckSetup", value); } }
        public IRegisterTenderSetup CreditSetup { get { return GetRelated<IRegisterTenderSetup>("CreditSetup"); } set { SetRelated("CreditSetup", value); } }
        public IRegisterTenderSetup DebitSetup { get { return GetRelated<IRegisterTenderSetup>("DebitSetup"); } set { SetRelated("DebitSetup", value); } }
        public IRegisterTenderSetup EscrowSetup { get { return GetRelated<IRegisterTenderSetup>("EscrowSetup"); } set { SetRelated("EscrowSetup", value); } }
        public IRegisterTenderSetup MiscSetup { get { return GetRelated<IRegisterTenderSetup>("MiscSetup"); } set { SetRelated("MiscSetup", value); } }
        public IScannerFormula ScannerFormulaKey { get { return GetRelated<IScannerFormula>("ScannerFormulaKey"); } set { SetRelated("ScannerFormulaKey", value); } }

        /// <summary>
        /// Nothing is cached: every read runs a new load, so each GetHardwareSetup call loads all
        /// of the register's setups.
        /// </summary>
        public IEnumerable RegisterHardwareSetups
        {
            get
            {
                RegisterHardwareSetupCollection setups = new RegisterHardwareSetupCollection();
                setups.UserInfo = UserInfo;
                setups.LoadFor(CashRegisterKey);
                return setups;
            }
        }

        /// <summary>
        /// Returns the first setup of the type in load order, or null if none matches. With
        /// enabledOnly false, a disabled setup also matches.
        /// </summary>
        public IRegisterHardwareSetup GetHardwareSetup(POSHardwaretype type, bool enabledOnly)
        {
            foreach (IRegisterHardwareSetup setup in RegisterHardwareSetups)
            {
                if (setup.HardwareType == type && (setup.IsEnabled || !enabledOnly))
                {
                    return setup;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the register by its RegisterID field rather than its key, so RegisterID must be
        /// set before the call.
        /// </summary>
        public Result LoadByID()
        {
            return LoadBy("RegisterID", RegisterID);
        }
    }

    public class CashRegisterCollection : ComponentCollection<CashRegister>, ICashRegisterCollection
    {
        /// <summary>
        /// Keeps the registers whose group path the user may access. Example: group "Main" with
        /// accessPath "Open" checks "Cashiering/Register Groups/Main/Open". Each register's group
        /// setup is resolved for each row.
        /// </summary>
        public Result LoadRegistersByAccess(IAccessUser user, string accessPath)
        {
            return LoadWhere(r => user.HasAccess("Cashiering/Register Groups/" + r.RegisterGroupSetupKey.RegisterGroup + "/" + accessPath));
        }
    }

    /// <summary>
    /// Per-tender switches; CashRegister holds one of these for each tender it supports.
    /// </summary>
    public class RegisterTenderSetup : Component, IRegisterTenderSetup
    {
        public int RegisterTenderSetupKey { get; set; }
        public bool IsTenderAllowed { get; set; }
        public bool IsOpendrawerOnTransaction { get; set; }
    }

    public class ScannerFormula : Component, IScannerFormula
    {
        public int ScannerFormulaKey { get; set; }
        public int HandlerKey { get; set; }
    }

    /// <summary>
    /// One device attached to one register; CashRegister.GetHardwareSetup picks among these by
    /// HardwareType and IsEnabled.
    /// </summary>
    public class RegisterHardwareSetup : Component, IRegisterHardwareSetup
    {
        public int RegisterHardwareSetupKey { get; set; }
        public ICashRegister CashRegister { get { return GetRelated<ICashRegister>("CashRegister"); } set { SetRelated("CashRegister", value); } }
        public POSHardwaretype HardwareType { get; set; }
        public string DeviceName { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class RegisterHardwareSetupCollection : ComponentCollection<RegisterHardwareSetup>
    {
        internal Result LoadFor(int cashRegisterKey)
        {
            // A register key of 1 or less matches no setup, so a register with key 0 has none.
            // Otherwise a setup matches when its register's key equals the given key.
            return LoadWhere(h => cashRegisterKey > 1 && Converter.CastToInt(h.CashRegister.PrimaryKey) == cashRegisterKey);
        }
    }

    /// <summary>
    /// RegisterGroup is the path segment checked in LoadRegistersByAccess; ReceiptHeader and
    /// ReceiptFooter frame the text from ReceiptDisplay_Text.
    /// </summary>
    public class RegisterGroupSetup : Component, IRegisterGroupSetup
    {
        public int RegisterGroupSetupKey { get; set; }
        public string RegisterGroup { get; set; }
        public bool IsEffective { get; set; }
        public string Endorsement { get; set; }
        public string ReceiptHeader { get; set; }
        public string ReceiptFooter { get; set; }
    }

    public class RegisterGroupSetupCollection : ComponentCollection<RegisterGroupSetup>, IRegisterGroupSetupCollection
    {
    }
}
