using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Attributes.Enum;

using Ps2ParametersManager;
using ParametersManager.Architecture;


namespace ATV71SystemCommonServices.ParametersManagerTools
{
    /// <summary>
    /// Classe de gestion des attributs Unitlabel, Value, FactoryValue, Min and MaxValue
    /// </summary>
    public class CommonParametersManagerServices : ParametersManager.Services.ParametersManagerServices
    {
        #region Constants
        /// <summary>
        /// These ids decide which attributes get the PS2 real/displayed conversion and unit
        /// handling.
        /// </summary>
        protected const string ATTRIB_UNITLABEL = "UnitLabel";
        protected const string ATTRIB_VALUE = "Value";
        protected const string ATTRIB_FACTORY_VALUE = "FactoryValue";
        protected const string ATTRIB_MIN_VALUE = "MinValue";
        protected const string ATTRIB_MAX_VALUE = "MaxValue";
        protected const string ATTRIB_MNEMO = "Mnemo";
        private const uint LIST_POSITION_OFFSET = 1;
	    /// <summary>
	    /// The {0} placeholder is filled with kernel.DomainId; the result is both the lookup path
	    /// of the port and the PMId an attribute must carry to use it.
	    /// </summary>
	    protected const string PS2PM_PATH = "{0}#DEV#Drive#DeviceModule.CD.ParameterModel";
        protected const string PS2OB1PM_PATH = "{0}#DEV#Drive$DEV#RsxOB1#DeviceModule.CD.ParameterModel";
        protected const string PS2OB2PM_PATH = "{0}#DEV#Drive$DEV#RsxOB2#DeviceModule.CD.ParameterModel";
        #endregion

        #region Attributes
        /// <summary>
        /// Cached port; it is looked up again whenever it is null or flagged Relased.
        /// </summary>
        private IPs2ParametersManagerPort m_PS2PmPort;
        /// <summary>
        /// Mnemos whose Value is displayed in binary rather than through the PS2 conversion.
        /// </summary>
        private readonly List<string> faultStatusWords = new List<string>() { "EP1", "EP2", "EP3", "EP4", "EP5", "EP6", "EP7", "EP8", "IP1", "IP2", "IP3", "IP4", "IP5", "IP6", "IP7", "IP8"};

        #endregion

       #region Constructor

        /// <summary>
        /// Build the common parameters manager service
        /// </summary>
        /// <param name="serviceOwner"></param>
        public CommonParametersManagerServices(IServiceOwner serviceOwner) : base(serviceOwner)
        { }



        #endregion

        #region Overrides

        /// <summary>
        /// Return the displayed representation of Mnemo
        /// </summary>
        /// <param name="relatedAttribute"></param>
        /// <returns></returns>
        protected override string GetDisplayModeValueOfAttribute(IAttribute relatedAttribute)
        {
            // The base display value is kept when no PS2 port applies or the attribute id is not
            // one of the four value ids.
            string displayedValue = base.GetDisplayModeValueOfAttribute(relatedAttribute);

            IPs2ParametersManagerPort ps2PMPOrt = GetPs2PMPort(relatedAttribute);

            if (ps2PMPOrt != null)
            {
                if (relatedAttribute.Id == ATTRIB_VALUE
                       || relatedAttribute.Id == ATTRIB_FACTORY_VALUE
                        || relatedAttribute.Id == ATTRIB_MIN_VALUE
                         || relatedAttribute.Id == ATTRIB_MAX_VALUE)
                {
                    // Direct cast: a parent that is not an IParameter throws, and a null parent
                    // only skips the unit handling.
                    IParameter relatedparameter = (IParameter) relatedAttribute.Parent;

                    //Display specific information depending on products
                    displayedValue = ps2PMPOrt.TransformRealValueToDisplayedValue(relatedAttribute, displayedValue);

                    /*Add units if needed
                   * the unit attribute will not be added in the case of an enum attribute because the enum values have integrate the units associated
                   * Attention to opening other product files:
                   * an enum attribute can also have an ISimpleAttribute type value!
                   * this case: in the loader, we must configure manually type of new PR values!
                        */
                    if (relatedparameter != null)
                    {
                        IAttribute unitAttrib = relatedparameter.GetAttribute(ATTRIB_UNITLABEL);

                        IAttribute valueAttribute = relatedparameter.GetAttribute(ATTRIB_VALUE);
                        IEnumerableAttribute enumAttribute = valueAttribute as IEnumerableAttribute;

                        if (enumAttribute != null)
                        {
                            // When the displayed text matches one of the enum's displayed values,
                            // the unit is dropped because that label already carries it.
                            foreach (string enumValue in enumAttribute.GetPossibleDisplayedValues())
                            {
                                if (displayedValue == enumValue)
                                {
                                    unitAttrib = null;
                                    break;
                                }
                            }
                        }

                        if (relatedAttribute.Id == ATTRIB_VALUE)
                        {
                            // Display faults and warnings words in binary format
                            IAttribute mnemoAttribute = relatedparameter.GetAttribute(ATTRIB_MNEMO);
                            if (mnemoAttribute != null && faultStatusWords.Contains(mnemoAttribute.AsString()))
                            {
                                // Built from the raw Value object, not from the converted text;
                                // for example 5 gives "101", with no leading zeros, and a negative
                                // value gives 32 digits.
                                int value = Convert.ToInt32(valueAttribute.AsObject());
                                displayedValue = Convert.ToString(value, 2);
                            }
                        }
                        if (unitAttrib != null)
                        {
                            // For example "50" and a unit label "Hz" give "50 Hz";
                            // GetRawValueFromDisplayModeValue removes exactly this " " plus unit.
                            displayedValue = displayedValue + " " + unitAttrib.AsDisplayedValue();
                        }
                    }
                }
            }
            return displayedValue;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Return the Edit representation of Mnemo
        /// </summary>
        /// <param name="relatedAttribute"></param>
        /// <returns></returns>
        protected override string GetEditModeValueOfAttribute(IAttribute relatedAttribute)
        {
            string editModeValue = base.GetEditModeValueOfAttribute(relatedAttribute);
            // The base edit value is used as the raw input of the PS2 conversion.
            editModeValue = GetEditModeValueFromRawValue(relatedAttribute, editModeValue);
            return editModeValue;
        }

        /// <summary>
        /// Increments the specified value if the decimal value is does not overflow.
        /// </summary>
        /// <param name="relatedAttribute">The related attribute.</param>
        /// <param name="oldEditModeValue">The old edit mode value.</param>
        /// <returns>the new value, or null if the incrementation is not possible</returns>
        protected override string GetEditModeIncrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
        {
            // Both values start at the old text, so when the displayed-to-real conversion returns
            // null the old edit value is returned unchanged.
            string rawValue = oldEditModeValue;
            string newEditModeValue = oldEditModeValue;

            // Retrieve the protocol engine port
            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);

            // Get the raw value
            if (ps2PMPort != null)
            {
                rawValue = ps2PMPort.TransformDisplayedValueToRealValue(relatedAttribute, oldEditModeValue);
            }

            // Update the value
            if (rawValue != null)
            {
                newEditModeValue = base.GetEditModeIncrementedValue(relatedAttribute, rawValue);

                // When the base cannot increment, the unchanged raw value is kept, so this path
                // returns the current value rather than null.
                if (newEditModeValue == null)
                {
                    newEditModeValue = rawValue;
                }

                if (ps2PMPort != null)
                {
                    newEditModeValue = ps2PMPort.TransformRealValueToDisplayedValue(relatedAttribute, newEditModeValue);
                }
            }

            return newEditModeValue;
        }

        /// <summary>
        /// Decrements the specified value if it is not minimum
        /// </summary>
        /// <param name="relatedAttribute">The related attribute.</param>
        /// <param name="oldEditModeValue">The old edit mode value.</param>
        /// <returns>
        /// the new value, or null if the incrementation is not possible
        /// </returns>
        protected override string GetEditModeDecrementedValue(IAttribute relatedAttribute, string oldEditModeValue)
        {
            string rawValue = oldEditModeValue;
            string newEditModeValue = oldEditModeValue;

            // Retrieve the protocol engine port
            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);

            // Get the raw value
            if (ps2PMPort != null)
            {
                rawValue = ps2PMPort.TransformDisplayedValueToRealValue(relatedAttribute, oldEditModeValue);
            }

            // Update the value
            if (rawValue != null)
            {
                newEditModeValue = base.GetEditModeDecrementedValue(relatedAttribute, rawValue);

                // When the base cannot decrement, the unchanged raw value is kept, so this path
                // returns the current value rather than null.
                if (newEditModeValue == null)
                {
                    newEditModeValue = rawValue;
                }

                if (ps2PMPort != null)
                {
                    newEditModeValue = ps2PMPort.TransformRealValueToDisplayedValue(relatedAttribute, newEditModeValue);
                }
            }

            return newEditModeValue;
        }

        /// <summary>
        /// Verify if the new value in edit mode is in the range of the relate attribute
        /// </summary>
        /// <param name="relatedAttribute">the attribute to check</param>
        /// <param name="editModeValueToCheck">the value to check (in edit mode)</param>
        /// <returns>true if the value is in range</returns>
        protected override bool IsValueInRangeOfAttribute(IAttribute relatedAttribute, string editModeValueToCheck)
        {
            bool result = false;

            // Retrieve the protocol engine port
            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);

            // Get the raw value
            if (ps2PMPort != null)
            {
                // The range is checked on the real value; a value the port cannot convert (null)
                // is reported as out of range.
                editModeValueToCheck = ps2PMPort.TransformDisplayedValueToRealValue(relatedAttribute, editModeValueToCheck);
            }

            if (editModeValueToCheck != null)
            {
                result = base.IsValueInRangeOfAttribute(relatedAttribute, editModeValueToCheck);
            }

            return result;
        }

        /// <summary>
        /// Writes the edit mode value to attribute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="relatedAttribute">The related attribute.</param>
        /// <param name="newEditModeValue">The new edit mode value.</param>
        /// <returns></returns>
        protected override bool WriteEditModeValueToAttribute(object sender, IAttribute relatedAttribute, string newEditModeValue)
        {
            bool result = false;

            // Retrieve the protocol engine port
            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);

            // Get the raw value
            if (ps2PMPort != null)
            {
                newEditModeValue = ps2PMPort.TransformDisplayedValueToRealValue(relatedAttribute, newEditModeValue);
            }

            // Nothing is written, and false is returned, when the conversion fails or the
            // CHA1/CHA2 check refuses the value.
            if ((newEditModeValue != null) && (CheckParameterSwitchingDependency(relatedAttribute, newEditModeValue) == true))
            {
                result = base.WriteEditModeValueToAttribute(sender, relatedAttribute, newEditModeValue);
            }

            return result;
        }

        /// <summary>
        /// Checks the parameter switching dependency.
        /// </summary>
        /// <param name="relatedAttribute">The related attribute.</param>
        /// <param name="newEditModeValue">The new edit mode value.</param>
        /// <returns></returns>
        private bool CheckParameterSwitchingDependency(IAttribute relatedAttribute, string newEditModeValue)
        {
            // CHA1 and CHA2 must not hold the same value unless one of them is "NO". A null
            // attribute, an empty value, a missing port or an attribute that is not an
            // Int16EnumAttribute all pass.
            bool result = true;

            if ((relatedAttribute != null) && (string.IsNullOrEmpty(newEditModeValue) == false))
            {
                IParameter parameterCHAx = relatedAttribute.Parent as IParameter;
                IParameter otherParameterCHAx = null;
                
                if (parameterCHAx != null)
                {
                    IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);

                    if (ps2PMPort != null)
                    {
                        string activeConf = ps2PMPort.GetActiveConfID();
                        string otherParameterId = null;
                        // For any other parameter otherParameterId stays null and the path ends
                        // with "PRM#"; the check then applies only if that lookup returns an
                        // IParameter.
                        if (string.Equals(parameterCHAx.Id, "CHA1"))
                        {
                            otherParameterId = "CHA2";
                        }
                        else if (string.Equals(parameterCHAx.Id, "CHA2"))
                        {
                            otherParameterId = "CHA1";
                        }

                        // The partner is looked up in the active configuration; for example conf
                        // "C1" and CHA1 give "MDL#DeviceParameters|CFG#C1|PRM#CHA2".
                        otherParameterCHAx = ps2PMPort.GetElement(string.Format("MDL#DeviceParameters|CFG#{0}|PRM#{1}",
                                                                                activeConf,
                                                                                otherParameterId)) as IParameter;
                    }
                }

                if(parameterCHAx != null && otherParameterCHAx != null)
                {
                    IExtendedAttribute otherCHAxValue = otherParameterCHAx.GetAttribute(ATTRIB_VALUE);
                    // The partner value comes from the base edit form, without the PS2 conversion,
                    // and is compared as a string with the new value.
                    string otherCHAxValueString = base.GetEditModeValueOfAttribute(otherCHAxValue);

                    Int16EnumAttribute relatedAttributeAsParameterEnum = relatedAttribute as Int16EnumAttribute;
                    if (relatedAttributeAsParameterEnum != null)
                    {
                        // "NO" is compared through its displayed text, so it must match the form
                        // of the value being written.
                        string noStringValue = relatedAttributeAsParameterEnum.GetDisplayedValueFromCode("NO");
                        if (!(
                             // out the test if two value contains no (no conflict possible, no error)
                             string.Equals(newEditModeValue, noStringValue) ||
                             string.Equals(otherCHAxValueString, noStringValue))
                             )
                        {
                            result = !string.Equals(newEditModeValue, otherCHAxValueString);
                        }
                    }

                }

            }
            return result;
        }


        #endregion Overrides

        #region Tools

        /// <summary>
        /// Return the PS2 PMServices according to the related attribute origin
        /// </summary>
        /// <param name="attribute">the attribute from which get the right PMServices</param>
        /// <returns>the PMServices or null if not found</returns>
        private IPs2ParametersManagerPort GetPs2PMPort(IAttribute attribute)
        {
            IPs2ParametersManagerPort port = null;

            // Lookup failures are swallowed, which leaves the previous reference (possibly
            // released) or null in the cache.
            if ((m_PS2PmPort == null) || m_PS2PmPort.Relased)
            {
                try
                {
                    m_PS2PmPort = (IPs2ParametersManagerPort)
                                    this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(PS2PM_PATH, kernel.DomainId)).parameterManagerPort;
                }
                catch(Exception)
                {
                    // Drive in not present!
                }
            }

            // Only attributes of the drive parameter model get the port; any other PMId gets null,
            // and callers then fall back to the base behaviour.
            if (attribute.PMId == string.Format(PS2PM_PATH, kernel.DomainId))
            {
                port = m_PS2PmPort;
            }

            return port;
        }

        #endregion


        /// <summary>
        /// Same unit handling as GetDisplayModeValueOfAttribute, but without the binary display of
        /// fault words.
        /// </summary>
        protected override string GetDisplayModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
        {
            string displayedValue = base.GetDisplayModeValueFromRawValue(relatedAttribute, rawValue);

            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);
            if (ps2PMPort != null)
            {
                if (relatedAttribute.Id == ATTRIB_VALUE || relatedAttribute.Id == ATTRIB_FACTORY_VALUE
                        || relatedAttribute.Id == ATTRIB_MIN_VALUE || relatedAttribute.Id == ATTRIB_MAX_VALUE)
                {
                    IParameter relatedparameter = (IParameter)relatedAttribute.Parent;

                    //Display specific information depending on products
                    displayedValue = ps2PMPort.TransformRealValueToDisplayedValue(relatedAttribute, rawValue);

                    /*Add units if needed
                    * the unit attribute will not be added in the case of an enum attribute because the enum values have integrate the units associated
                    * Attention to opening other product files:
                    * an enum attribute can also have an ISimpleAttribute type value!
                    * this case: in the loader, we must configure manually type of new PR values!
                         */
                    if (relatedparameter != null)
                    {
                        IAttribute unitAttrib = relatedparameter.GetAttribute(ATTRIB_UNITLABEL);
                        IEnumerableAttribute enumAttribute = null; ;

                        IAttribute valueAttribute = relatedparameter.GetAttribute(ATTRIB_VALUE);
                        if (valueAttribute is IEnumerableAttribute)
                        {
                            enumAttribute = valueAttribute as IEnumerableAttribute;
                        }

                        if (enumAttribute != null)
                        {
                            foreach (string enumValue in enumAttribute.GetPossibleDisplayedValues())
                            {
                                if (displayedValue == enumValue)
                                {
                                    unitAttrib = null;
                                    break;
                                }
                            }
                        }

                        if (unitAttrib != null)
                        {
                            displayedValue = displayedValue + " " + unitAttrib.AsDisplayedValue();
                        }
                    }
                }
            }
            return displayedValue;
        }

        protected override string GetEditModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
        {
            // The base conversion runs first, and the PS2 conversion is applied to its output.
            rawValue = base.GetEditModeValueFromRawValue(relatedAttribute, rawValue);

            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);
            if (ps2PMPort != null)
            {
                if (relatedAttribute.Id == ATTRIB_VALUE || relatedAttribute.Id == ATTRIB_FACTORY_VALUE
                       || relatedAttribute.Id == ATTRIB_MIN_VALUE || relatedAttribute.Id == ATTRIB_MAX_VALUE)
                {
                    rawValue = ps2PMPort.TransformRealValueToDisplayedValue(relatedAttribute, rawValue);
                }
            }

            return rawValue;
        }

        /// <summary>
        /// Inverse of the display conversion: it strips the unit and then converts; a null input, a
        /// missing port or a null parent returns the input unchanged, and the base class is not
        /// called.
        /// </summary>
        protected override string GetRawValueFromDisplayModeValue(IAttribute relatedAttribute, string displayModeValue)
        {
            string rawValue = displayModeValue;
            if (rawValue == null)
                return rawValue;

            string displayModeValueWithoutUnit = displayModeValue;

            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);
            if (ps2PMPort != null)
            {
                IParameter relatedparameter = (IParameter)relatedAttribute.Parent;

                if (relatedparameter != null)
                {
                    IAttribute unitAttrib = relatedparameter.GetAttribute(ATTRIB_UNITLABEL);
                    IEnumerableAttribute enumAttribute = null; ;

                    IAttribute valueAttribute = relatedparameter.GetAttribute(ATTRIB_VALUE);
                    if (valueAttribute is IEnumerableAttribute)
                    {
                        enumAttribute = valueAttribute as IEnumerableAttribute;
                    }

                    if (enumAttribute != null)
                    {
                        foreach (string enumValue in enumAttribute.GetPossibleDisplayedValues())
                        {
                            if (displayModeValue == enumValue)
                            {
                                unitAttrib = null;
                                break;
                            }
                        }
                    }
                
                    //Remove the unit, if present, from the displayed value
                    if (unitAttrib != null)
                    {
                        string unit = " " + unitAttrib.AsDisplayedValue();
                        // Replace removes every " unit" occurrence; for example "50 Hz" with unit
                        // "Hz" gives "50".
                        displayModeValueWithoutUnit = displayModeValue.Replace(unit, string.Empty);
                    }
                    // Converted against the parameter's Value attribute, not against
                    // relatedAttribute.
                    rawValue = ps2PMPort.TransformDisplayedValueToRealValue(valueAttribute, displayModeValueWithoutUnit);
                }
            }

            return rawValue;
        }

        protected override string GetRawValueFromEditModeValue(IAttribute relatedAttribute, string editModeValue)
        {
            string rawValue = base.GetRawValueFromEditModeValue(relatedAttribute, editModeValue);

            IPs2ParametersManagerPort ps2PMPort = GetPs2PMPort(relatedAttribute);
            if (ps2PMPort != null)
            {
                // When a port applies, the base result is discarded and the original edit value is
                // converted instead.
                rawValue = ps2PMPort.TransformDisplayedValueToRealValue(relatedAttribute, editModeValue);
            }

            return rawValue;
        }
    }
}
