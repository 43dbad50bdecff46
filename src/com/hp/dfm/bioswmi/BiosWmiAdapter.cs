/*
 * Forwards each BIOS call to one of two back ends chosen once in the constructor: BiosPublicWmi
 * for BIOS_PUBLIC_WMI_UTILITY or BiosConfigurationWmi for BIOS_CONFIGURATION_WMI. Every override
 * branches on the stored _Type and calls only the matching instance, while the other field stays
 * null. Results from BiosConfigurationWmi, a bool or a numeric code, are turned into an
 * ItemDispositionCode here; BiosPublicWmi results pass through unchanged. setBAP is the only way
 * this class hands the admin password to the public back end.
 */
using System.Management;
using com.hp.siam;

namespace com.hp.dfm.bioswmi
{
    public class BiosWmiAdapter : BiosWmiAbstract
        {
        #region private members
        /// <summary>
        /// Only the field matching _Type is created, and the other stays null for the adapter's
        /// lifetime.
        /// </summary>
        private BiosPublicWmi _biospublicwmi = null;
        private BiosConfigurationWmi _biosconfigwmi = null;

        //members
        private AdapteeType _Type;

        #region methods
        #region constructors and destructor
        // Constructor
        public BiosWmiAdapter(AdapteeType enType)
            {
            // Any other AdapteeType value creates neither back end.
            if (enType == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                _biospublicwmi = new BiosPublicWmi();
                _Type = AdapteeType.BIOS_PUBLIC_WMI_UTILITY;
                }
            else if (enType == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                // Uses the same namespace path that BiosPublicWmi queries.
                _biosconfigwmi = new BiosConfigurationWmi(null, "root\\HP\\InstrumentedBIOS");
                _Type = AdapteeType.BIOS_CONFIGURATION_WMI;
                }
            }
        #endregion constructors and destructor
        #endregion methods

        #endregion private members

        #region public methods
        /// <summary>
        /// Stores the base64 admin password on the public back end and returns true; with the
        /// configuration back end nothing is stored and it returns false. Because BiosPublicWmi
        /// keeps the value in a static field, it applies to every BiosPublicWmi instance in the
        /// process, not only this adapter's.
        /// </summary>
        public bool setBAP(string strBAP)
            {
            bool bret = false;
            if (_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                _biospublicwmi.EncodedBap = strBAP;
                bret = true;
                }
            return bret;
            }
        #endregion public methods

        #region overrides

        /// <summary>
        /// Only the public back end performs a lookup here, and its disposition is returned
        /// unchanged.
        /// </summary>
        public override ItemDispositionCode GetBiosSettingValue(string sName, out int iValue)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;
            iValue = 0;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                enRet = ItemDispositionCode.PF_SUCCESS;
                }
            else if ( _Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.GetBiosSettingValue(sName, out iValue);
                }

            return enRet;
            }

        public override ItemDispositionCode GetBiosSettingValue(string sName, out string[] asValues)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;
            asValues = null;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                enRet = ItemDispositionCode.PF_SUCCESS;
                // The configuration back end reports only success or failure, so every failure
                // becomes PF_NOTSUPPORTED, whatever its cause.
                if (_biosconfigwmi.GetBiosSettingValue(sName, out asValues))
                    {
                    enRet = ItemDispositionCode.PF_SUCCESS;
                    }
                else
                    {
                    enRet = ItemDispositionCode.PF_NOTSUPPORTED;
                    }
                }
            else if (_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.GetBiosSettingValue(sName, out asValues);
                }

            return enRet;
            }

        public override ItemDispositionCode GetBiosSettingValue(string sName, out string sValue)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;
            sValue = string.Empty;

            if(_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                // Same collapse as the list getter: true gives PF_SUCCESS and false gives
                // PF_NOTSUPPORTED.
                if(_biosconfigwmi.GetBiosSettingValue(sName, out sValue))
                    {
                    enRet = ItemDispositionCode.PF_SUCCESS;
                    }
                else
                    {
                    enRet = ItemDispositionCode.PF_NOTSUPPORTED;
                    }
                }
            else if(_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.GetBiosSettingValue(sName, out sValue);
                }

            return enRet;
            }

        /// <summary>
        /// On the configuration path Subcode stays 0 and SubcodeInfo stays empty, because that
        /// getter returns only a bool. The public path fills both.
        /// </summary>
        public override ItemDispositionCode GetBiosSettingValue(string sName, out string sValue,
                            out int Subcode, out string SubcodeInfo)
            {
            State.logger.information("Executing method GetBiosSettingValue. setting name :" + sName);

            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;
            sValue = string.Empty;
            Subcode = 0;
            SubcodeInfo = string.Empty;

            if(_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                State.logger.information("Bios adaptee type" + AdapteeType.BIOS_CONFIGURATION_WMI.ToString());
                if(_biosconfigwmi.GetBiosSettingValue(sName, out sValue))
                    {
                    enRet = ItemDispositionCode.PF_SUCCESS;
                    }
                else
                    {
                    enRet = ItemDispositionCode.PF_NOTSUPPORTED;
                    }
                }
            else if(_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                State.logger.information("Bios adaptee type" + AdapteeType.BIOS_PUBLIC_WMI_UTILITY.ToString());
                enRet = _biospublicwmi.GetBiosSettingValue(sName, out sValue,
                                        out Subcode, out SubcodeInfo);
                }

            return enRet;
            }

        /// <summary>
        /// On the configuration path the password goes through that back end's setting writer, its
        /// numeric result is kept as Subcode with text from its own GetSubcodeInfo, and any
        /// non-zero result becomes PF_NOTSUPPORTED. The public path delegates to
        /// BiosPublicWmi.SetBiosPassword, which uses the value stored through setBAP.
        /// </summary>
        public override ItemDispositionCode SetBiosPassword(string sName, string sValue, out int Subcode, out string SubcodeInfo)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;
            Subcode = 0;
            SubcodeInfo = string.Empty;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                // An empty auth string is passed, so this path supplies no admin password.
                string bapStringBase64 = string.Empty;
                Subcode = (int)_biosconfigwmi.SetBiosSettingValue(sName, sValue, bapStringBase64);
                SubcodeInfo = _biosconfigwmi.GetSubcodeInfo(Subcode);

                if (0 != Subcode)
                    enRet = ItemDispositionCode.PF_NOTSUPPORTED;
                }
            else if (_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.SetBiosPassword(sName, sValue, out Subcode, out SubcodeInfo);
                }

            return enRet;
            }

        public override ItemDispositionCode SetBiosSettingValue(string sName, string sValue)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                string bapStringBase64 = string.Empty;
                // The numeric result is only compared with 0, and any non-zero value becomes
                // PF_NOTSUPPORTED.
                if (0 != _biosconfigwmi.SetBiosSettingValue(sName, sValue, bapStringBase64))
                    {
                    enRet = ItemDispositionCode.PF_NOTSUPPORTED;
                    }
                }
            else if (_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.SetBiosSettingValue(sName, sValue);
                }

            return enRet;
            }

        /// <summary>
        /// Only the public back end writes here; it joins the items with commas before the BCU
        /// call.
        /// </summary>
        public override ItemDispositionCode SetBiosSettingValue(string sName, string[] asValues)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                enRet = ItemDispositionCode.PF_SUCCESS;
                }
            else if (_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.SetBiosSettingValue(sName, asValues);
                }

            return enRet;
            }

        /// <summary>
        /// The public back end formats the integer as text before the BCU write.
        /// </summary>
        public override ItemDispositionCode SetBiosSettingValue(string sName, int iValue)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                enRet = ItemDispositionCode.PF_SUCCESS;
                }
            else if (_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.SetBiosSettingValue(sName, iValue);
                }

            return enRet;
            }

        /// <summary>
        /// Same shape as SetBiosPassword: the configuration path writes with an empty auth string
        /// and turns any non-zero result into PF_NOTSUPPORTED, while the public path fills Subcode
        /// from the BCU exit code.
        /// </summary>
        public override ItemDispositionCode SetBiosSettingValue(string sName, string sValue,
                                        out int Subcode, out string SubcodeInfo)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;
            Subcode = 0;
            SubcodeInfo = string.Empty;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                string bapStringBase64 = string.Empty;
                Subcode = (int)_biosconfigwmi.SetBiosSettingValue(sName, sValue, bapStringBase64);
                SubcodeInfo = _biosconfigwmi.GetSubcodeInfo(Subcode);

                if(0 != Subcode)
                    enRet = ItemDispositionCode.PF_NOTSUPPORTED;
                }
            else if (_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.SetBiosSettingValue(sName, sValue, out Subcode, out SubcodeInfo);
                }

            return enRet;
            }

        /// <summary>
        /// Only the configuration path uses sAuthString; the public path ignores it and relies on
        /// the password stored through setBAP.
        /// </summary>
        public override ItemDispositionCode SetBiosSettingValue(string sName, string sValue, string sAuthString,
                                            out int Subcode, out string SubcodeInfo)
            {
            ItemDispositionCode enRet = ItemDispositionCode.PF_SUCCESS;
            Subcode = 0;
            SubcodeInfo = string.Empty;

            if (_Type == AdapteeType.BIOS_CONFIGURATION_WMI)
                {
                Subcode = (int)_biosconfigwmi.SetBiosSettingValue(sName, sValue, sAuthString);
                SubcodeInfo = _biosconfigwmi.GetSubcodeInfo(Subcode);

                // Success returns early, with Subcode 0 and its text already set.
                if (0 == Subcode)
                    return enRet;

                // Uses its own table for the configuration back end's results, which differs from
                // BiosPublicWmi's: 1 and 4 give PF_FAILED, 2 and 6 give PF_WMI_ERROR, 3 and 5 give
                // PF_BAD_PARAM_STR, and anything else gives INTERNAL_ERROR. Example: result 3
                // gives PF_BAD_PARAM_STR here, where BiosPublicWmi's map would give DEVICE_BUSY.
                switch (Subcode)
                    {
                    case 1:
                        enRet = ItemDispositionCode.PF_FAILED;
                        break;
                    case 2:
                        enRet = ItemDispositionCode.PF_WMI_ERROR;
                        break;
                    case 3:
                        enRet = ItemDispositionCode.PF_BAD_PARAM_STR;
                        break;
                    case 4:
                        enRet = ItemDispositionCode.PF_FAILED;
                        break;
                    case 5:
                        enRet = ItemDispositionCode.PF_BAD_PARAM_STR;
                        break;
                    case 6:
                        enRet = ItemDispositionCode.PF_WMI_ERROR;
                        break;
                    default:
                        enRet = ItemDispositionCode.INTERNAL_ERROR;
                        break;
                    }
                }
            else if(_Type == AdapteeType.BIOS_PUBLIC_WMI_UTILITY)
                {
                enRet = _biospublicwmi.SetBiosSettingValue(sName, sValue, out Subcode, out SubcodeInfo);
                }

            return enRet;
            }
        #endregion overrides
        }
}
