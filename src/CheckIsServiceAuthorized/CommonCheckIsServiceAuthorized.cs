/*
 * Decides, for each registered service id, whether a device service may start, and refuses it with
 * ServiceResult.ODT and a warning dialog when the device state forbids it. The constructor binds
 * service ids to check callbacks through the base class. Each callback combines state attributes
 * inherited from the base with device parameters, some taken from the cached parameter model and
 * some read live from the device. Parameter lookups resolve the provider, the configurations and
 * the parameters lazily and cache them in fields that all helpers share. Each device access
 * connects, locks and acts, then unlocks if locked and disconnects in a finally block, and
 * isPanelShown carries the TCT warning state from a disconnect check to the next connect.
 */
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DD.FM;
using DD.FM.Architecture;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using GUIDeviceLibrary.SafetyPopup;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace ATV71SystemCommonServices.CheckIsServiceAuthorized
{
    /// <summary>
    /// Relies on base members kernel and systemDevice and on the inherited state attributes, such
    /// as motorRunning, currentInjection and isControlPanelActive, which are read here only through
    /// AsBoolean.
    /// </summary>
    public class CommonCheckIsServiceAuthorized : DD.SysDev.System.CheckIsServiceAuthorized
    {
        #region Constants

        /// <summary>
        /// Model name passed to provider.GetModel; both the RAM and the CommandPanel configurations
        /// are taken from this model.
        /// </summary>
        private const string DEVICE_PARAMETERS = "DeviceParameters";

        /// <summary>
        /// FLU is both a RAM parameter id and the HMIS value that IsMotorInFlux compares against.
        /// </summary>
        private const string FLU_PARAMETER_NAME = "FLU";
        /// <summary>
        /// NST and FST serve only as HMIS values in IsMotorInNSTOrFST, never as parameter ids.
        /// </summary>
        private const string NST_PARAMETER_NAME = "NST";
        private const string FST_PARAMETER_NAME = "FST";
        private const string TCT_PARAMETER_NAME = "TCT";
        private const string CMDC_PARAMETER_NAME = "CMDC";
        private const string ADC_PARAMETER_NAME = "ADC";
        private const string HMIS_PARAMETER_NAME = "HMIS";
        private const string RAM_CONFIGURATION = "RAM";
        private const string VALUE_ATTRIBUTE = "Value";
        private const string FACTORY_VALUE_ATTRIBUTE = "FactoryValue";
        /// <summary>
        /// Formatted with kernel.DomainId to locate the ParametersManagerBrick that every parameter
        /// helper caches in provider.
        /// </summary>
        private const string MODEL_PATH = "{0}#DEV#Drive#DeviceModule.CD.ParameterModel";
        /// <summary>
        /// Passed to ServiceToolsModbusATV71 in the constructor.
        /// </summary>
        protected const string SERVICE_ID = "CheckIsServiceAuthorized";

        /// <summary>
        /// These value strings are compared with the string form of Value attributes: LEL and PFO
        /// both make IsTCTSetToLevel true, CT marks ADC as continuous, FCT marks FLU as continuous,
        /// and LCC is the CMDC value that IsCommandActiveInAnotherChannel looks for.
        /// </summary>
        private const string TCT_VALUE_LEVEL = "LEL";
        private const string FORWARD_PRTY = "PFO";
        private const string ADC_CONTINIOUS = "CT";
        private const string FLU_CONTINIOUS = "FCT";
        private const string CMDC_VALUE_LCC = "LCC";

        /// <summary>
        /// Domain-qualified path, formatted with kernel.DomainId and resolved once in the
        /// constructor into forcedLoacalActive.
        /// </summary>
        private const string _CommandPanelLocalForcedValueAttributeFullPath =
            "{0}#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel|MDL#Environment|CFG#ATVCommandState|PRM" +
            "#State_LocalForcingActive|ATB#command.state";

        /// <summary>
        /// Resolved into commandDisconnect in the constructor, and again in RunCommandPanel if the
        /// field is still null.
        /// </summary>
        private const string _CommandPanelDisconnectAttributeFullPath =
             "{0}#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#ATVCommandState|PRM" +
            "#Command_Disconnect|ATB#command.state";

        /// <summary>
        /// Relative paths looked up through systemDevice.ExtraDataParametersManager, so unlike the
        /// two paths above they take no domain id.
        /// </summary>
        private const string InactiveCommandInFirmwareInCompatiblePath =
            "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#InactiveCommandInFirmwareInCompatibleMode|ATB#value";
        private const string IS_INACTIVATE_SAFETY_DIALOG_SHOWN =
            "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#IsCommandInactivateSafetyDialogShown|ATB#value";
        #endregion

        #region Private Fields
        /// <summary>
        /// Lazy caches shared by all helpers. None of them is ever reset, so a parameter resolved
        /// by one check is reused by every other check for the life of the object.
        /// </summary>
        private ParametersManagerBrick provider;
        private IConfiguration ramConf;
        private IConfiguration commandConfig;
        /// <summary>
        /// hmisParameter comes from the CommandPanel configuration; the other parameter fields come
        /// from the RAM configuration.
        /// </summary>
        private IParameter hmisParameter;
        private IParameter tctParameter;
        private IParameter cmdcParameter;
        private IParameter adcParameter;
        private IParameter fluParameter;

        /// <summary>
        /// Set by the TCT warning paths in InactiveCommandPanel so that the warning is not shown
        /// again, and cleared at the start of ActivateCommandPanel so that the next disconnect can
        /// show it once more.
        /// </summary>
        private bool isPanelShown;

        /// <summary>
        /// Backing field of CommunicationServiceTools. The code uses the field and the property
        /// interchangeably, and both name the same object.
        /// </summary>
        private ServiceTools communicationServiceTools;
        private readonly SafetyMessages safetyMsgs;

        #endregion

        #region Private properties

        // local force mode activation tag from VSD
        private IAttribute forcedLoacalActive;
        //Command state for admin state Disconnected in SCT
        private IAttribute commandDisconnect;
        /// <summary>
        /// Null until SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute runs, which happens
        /// in ActivateCommandPanel; while it is null, InactiveCommandPanel takes its else branch.
        /// </summary>
        private IAttribute InactiveCommandInFirmwareInCompatibleModeAtt;
        /// <summary>
        /// Resolved on first use by SetInactivateSafetyDialogShownParam.
        /// </summary>
        private IAttribute isCommandInactiveSafetyDoalogShownAtt;
        /// <summary>
        /// Filled by an as cast, so it is null when the device's ParametersManager is not a
        /// Ps2ParametersManagerPort; it is handed to the EEPROM save in writeADCParameterOnline.
        /// </summary>
        private IParametersManagerPort m_ParametersManager;
        #endregion

        #region Constructor

        /// <summary>
        /// Requires serviceOwner to be a DeviceBrick. The cast below throws InvalidCastException
        /// otherwise, after the base constructor has already run.
        /// </summary>
        public CommonCheckIsServiceAuthorized(IArchitectureElement serviceOwner)
            : base(serviceOwner)
        {
            safetyMsgs = new SafetyMessages();
            /* Tools for communication */
            var device = (DeviceBrick)serviceOwner;
            // Built for this device under SERVICE_ID, this one tools object serves every online
            // read and write in the class.
            CommunicationServiceTools = new ServiceToolsModbusATV71(SERVICE_ID, device);
            m_ParametersManager = (device.ParametersManager as Ps2ParametersManager.Ps2ParametersManagerPort);

            // Each registration binds a service id to a callback that returns a ServiceResult;
            // connect and disconnect of the command panel each get their own check.
            AddCustomizedServiceAutorization("ConnectCommandService", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ActivateCommandPanel));
            AddCustomizedServiceAutorization("DisconnectCommandService", new DD.SysDev.System.AddCustomizedServiceAutorization(this.InactiveCommandPanel));
            AddCustomizedServiceAutorization("AutotuneLauncher", new DD.SysDev.System.AddCustomizedServiceAutorization(this.AutotuneAutorization));

            // Seven services share one gating check, so any change to ChecksGatingOnStates changes
            // the authorization of all of them.
            AddCustomizedServiceAutorization("ProtectionChangePasswordFunction", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ChecksGatingOnStates));
            AddCustomizedServiceAutorization("ProtectionCreatePasswordFunction", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ChecksGatingOnStates));
            AddCustomizedServiceAutorization("ProtectionDeletePasswordFunction", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ChecksGatingOnStates));
            AddCustomizedServiceAutorization("ProtectionSetTransferRightsFunction", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ChecksGatingOnStates));
            AddCustomizedServiceAutorization("ATV71FactorySettingsFunction", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ChecksGatingOnStates));
            AddCustomizedServiceAutorization("ATV71MultiConfiguration", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ChecksGatingOnStates));
            AddCustomizedServiceAutorization("PersonalisationServiceId", new DD.SysDev.System.AddCustomizedServiceAutorization(this.ChecksGatingOnStates));

            // kernel comes from the base class. When it is null, both attributes stay null here,
            // and RunCommandPanel retries the commandDisconnect lookup later.
            if (kernel != null)
            {
                this.forcedLoacalActive =
                    ElementPath.GetExistingAttribute(string.Format(_CommandPanelLocalForcedValueAttributeFullPath, kernel.DomainId),
                                                      kernel);
                #region implementation SCT2
                this.commandDisconnect =
                    ElementPath.GetExistingAttribute(string.Format(_CommandPanelDisconnectAttributeFullPath, kernel.DomainId), kernel);
                #endregion
            }
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Service tools for communication.
        /// </summary>
        protected ServiceTools CommunicationServiceTools
        {
            get { return communicationServiceTools; }
            set { communicationServiceTools = value; }
        }
        #endregion

        /// <summary>
        /// Sets the inactivate safety dialog shown parameter.
        /// </summary>
        /// <param name="isDialogShown">if set to <c>true</c> [is dialog shown].</param>
        private void SetInactivateSafetyDialogShownParam(bool isDialogShown)
        {
            // Resolved once and cached. Later calls only write the new value, passing this
            // instance as the source of the change.
            if (null == isCommandInactiveSafetyDoalogShownAtt)
            {
                isCommandInactiveSafetyDoalogShownAtt =
                    (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(IS_INACTIVATE_SAFETY_DIALOG_SHOWN);
            }
            isCommandInactiveSafetyDoalogShownAtt.ChangeFrom(this, isDialogShown);
        }

        /// <summary>
        /// Sets the is command disconnect due to firmware inconsistency attribute.
        /// </summary>
        /// <param name="isDueToFirmwareInconsistency">if set to <c>true</c> the line command is Disbaled due to firmware inconsistency.</param>
        private void SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute(bool isDueToFirmwareInconsistency)
        {
            // Same resolve-once-then-write pattern. ActivateCommandPanel writes false here, and
            // InactiveCommandPanel branches on the value of this attribute.
            if (null == this.InactiveCommandInFirmwareInCompatibleModeAtt)
            {
                this.InactiveCommandInFirmwareInCompatibleModeAtt =
                    (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(InactiveCommandInFirmwareInCompatiblePath);
            }
            this.InactiveCommandInFirmwareInCompatibleModeAtt.ChangeFrom(this, isDueToFirmwareInconsistency);
        }

        #region utilities methods

        /// <summary>
        /// Resolves provider and then ramConf on first use and caches both. Precondition: the model
        /// at MODEL_PATH must exist, because ramConf is dereferenced below without a null check.
        /// The result is whatever the RAM configuration holds for paramID.
        /// </summary>
        private IParameter GetRAMParameter(string paramID)
        {
            IParameter parameter = null;

            if (provider == null)
            {
                provider =
                    kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH,
                                                                                             kernel.DomainId));
            }

            if (provider != null && ramConf == null)
            {
                ramConf = provider.GetModel(DEVICE_PARAMETERS).GetConfiguration(RAM_CONFIGURATION);
            }

            parameter = ramConf.GetParameter(paramID);
            return parameter;
        }

        /// <summary>
        /// Updates only the Value attribute in the cached model, not the device. WriteParameter
        /// calls it only after the device write has succeeded, which keeps the model and the device
        /// in step.
        /// </summary>
        private void WriteParameterOffline(IParameter parameterToWrite, ushort valueToWrite)
        {
            parameterToWrite.GetAttribute(VALUE_ATTRIBUTE).ChangeFrom(this, valueToWrite);
        }

        /// <summary>
        /// Writes specific parameter offline and online.
        /// </summary>
        /// <param name="paramereID">The paramere ID.</param>
        /// <param name="writeDefaultValue">if set to <c>true</c>, writes default value else the value will be 0.</param>
        private void WriteParameter(string paramereID, bool writeDefaultValue)
        {
            // The device is written first and the model second. With writeDefaultValue false the
            // value stays 0; with true it is the parsed FactoryValue, so a FactoryValue of "3"
            // writes 3. A missing parameter or a failed device write changes nothing, and the
            // caller is not told the outcome.
            bool written = false;
            IParameter param = GetRAMParameter(paramereID);
            ushort value = 0;
            if (param != null)
            {
                if (writeDefaultValue)
                {
                    value = GetParameterDefaultValue(param);
                }
                written = WriteParameterOnline(param, value);
                if (written)
                {
                    WriteParameterOffline(param, value);
                }
            }
        }

        /// <summary>
        /// ushort.Parse accepts only integer text from 0 to 65535. Any other FactoryValue text
        /// throws FormatException or OverflowException, and the exception propagates out of
        /// WriteParameter.
        /// </summary>
        private ushort GetParameterDefaultValue(IParameter parameter)
        {
            object val = parameter.GetAttribute(FACTORY_VALUE_ATTRIBUTE).AsObject();
            return ushort.Parse(val.ToString());
        }

        /// <summary>
        /// Gets the CMI parameter.
        /// </summary>
        /// <returns></returns>
        private IParameter GetCmiParameter()
        {
            // CMI is looked up in the RAM configuration like any other parameter.
            return GetRAMParameter("CMI");
        }

        /// <summary>
        /// Writes parameter online (on device) (writes and saves in eeprom all the parameters, cmi = 2)
        /// </summary>
        /// <param name="parameterToWrite">The parameter to write.</param>
        /// <param name="valueToWrite">The value to write.</param>
        private bool WriteParameterOnline(IParameter parameterToWrite, ushort valueToWrite)
        {
            // Returns true only when the write of the target parameter succeeded; the result of
            // the CMI write is ignored.
            bool written = false;
            ushort value = 2;
            // Order matters because of short-circuit evaluation: Connect is attempted only when
            // the tools exist and the device is in synchro mode, so offline the method returns
            // false without touching the device.
            if (CommunicationServiceTools != null
                && systemDevice.IsInSynchroMode
                && CommunicationServiceTools.Connect())
            {
                try
                {
                    // Both writes run only under a write lock. The CMI write happens even when the
                    // first write returned false.
                    if (CommunicationServiceTools.LockDevice(LockStates.Write))
                    {
                        written = communicationServiceTools.WriteFunction(parameterToWrite, valueToWrite);
                        communicationServiceTools.WriteFunction(GetCmiParameter(), value);
                    }

                }
                finally
                {
                    // Runs after every successful Connect, even if a write throws. The lock is
                    // released only if one is held, and the connection is always closed.
                    if (CommunicationServiceTools.DeviceIsLocked)
                    {
                        communicationServiceTools.UnlockDevice();
                    }
                    CommunicationServiceTools.Disconnect();
                }
            }
            return written;
        }

        /// <summary>
        /// Writes the ADC parameter to eeprom.
        /// </summary>
        private void writeADCParameterOnline()
        {
            // The first call only caches adcParameter and writes nothing. Writing happens on later
            // calls, or already on the first call if IsADCAssignedToContinious has filled the
            // shared field before.
            if (null == adcParameter)
            {
                adcParameter = GetRAMParameter(ADC_PARAMETER_NAME);
            }
            else
            {
                ushort value = 1;
                // Uses the same connect guard as WriteParameterOnline, so nothing is written
                // offline.
                if (CommunicationServiceTools != null
                    && systemDevice.IsInSynchroMode
                    && CommunicationServiceTools.Connect())
                {
                    try
                    {
                        if (CommunicationServiceTools.LockDevice(LockStates.Write))
                        {
                            // Writes 1 to ADC, then saves the current configuration to EEPROM
                            // through ConfigurationTools with m_ParametersManager, all under the
                            // same write lock. The result of the ADC write is not checked before
                            // the save.
                            communicationServiceTools.WriteFunction(adcParameter, value);
                            ATV71Dtm.Drive.DeviceServices.Common.Tools.ConfigurationTools._SaveCurrentConfigurationInEeprom(
                                communicationServiceTools, m_ParametersManager);
                        }
                    }
                    finally
                    {
                        if (CommunicationServiceTools.DeviceIsLocked)
                        {
                            communicationServiceTools.UnlockDevice();
                        }
                        CommunicationServiceTools.Disconnect();
                    }
                }
            }
        }


        /// <summary>
        /// Outside synchro mode the result is always Ok. In synchro mode any one of seven
        /// conditions refuses with ODT. Because || short-circuits from left to right, the device
        /// read inside IsFLUisInContinuousState happens only when the three checks before it are
        /// false.
        /// </summary>
        private ServiceResult ChecksGatingOnStates(string serviceId, params object[] serviceArgs)
        {
            ServiceResult isCheckedOk = ServiceResult.Ok;
            if (systemDevice.IsInSynchroMode)
            {
                if (this.motorRunning.AsBoolean() || this.currentInjection.AsBoolean() || this.IsADCAssignedToContinious() || this.IsFLUisInContinuousState()
                    || this.IsMotorInFlux() || this.autotuneRunning.AsBoolean() || this.forcedLocal.AsBoolean())
                {
                    isCheckedOk = ServiceResult.ODT;
                }
            }
            // safetyMsgs is set in the constructor and never replaced, so the generic
            // authorized-operation dialog appears for every refusal.
            if ((isCheckedOk != ServiceResult.Ok) && (safetyMsgs != null))
            {
                IFunctionsProvider functionManager = systemDevice.functionManager;
                MsgConf messageDialogBoxConf =
                    new MsgConf(MsgIco.Warning, MsgStyle.CriticalMessage, MsgBt.Ok,
                                ATV71SystemCommonServices.Properties.Resources.AUTHORIZED_OPERATION_HEADER);
                List<string> message = new List<string>();
                message.Add(ATV71SystemCommonServices.Properties.Resources.AUTHORIZED_OPERATION_TEXT);
                functionManager.DisplayMessageDialogBox(messageDialogBoxConf, message);
            }
            return isCheckedOk;
        }

        #endregion

        private ServiceResult ActivateCommandPanel(string serviceId, params object[] serviceArgs)
        {
            ServiceResult isCheckedOk = ServiceResult.Ok;

            // Equivalent to clearing isPanelShown unconditionally, which re-arms the TCT warning
            // for the next disconnect.
            if (isPanelShown)
            {
                isPanelShown = false;
            }
            // Both extra-data flags are cleared before any check, so they are reset even when the
            // connect is refused.
            this.SetInactivateSafetyDialogShownParam(false);
            this.SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute(false);
            // Uses the same gates as ChecksGatingOnStates, plus IsCommandActiveInAnotherChannel,
            // which reads CMDC from the device and is true when CMDC equals LCC.
            if (systemDevice.IsInSynchroMode)
            {
                if (this.motorRunning.AsBoolean() || this.currentInjection.AsBoolean() || this.IsMotorInFlux() ||
                    this.IsADCAssignedToContinious() || this.IsFLUisInContinuousState()
                    || this.autotuneRunning.AsBoolean() || this.forcedLocal.AsBoolean() || this.IsCommandActiveInAnotherChannel())
                {
                    isCheckedOk = ServiceResult.ODT;
                }
            }
            // Re-evaluates a subset of the conditions, reading FLU and CMDC from the device a
            // second time, only to choose the message. A refusal caused by current injection, HMIS
            // flux, ADC or FLU continuous, or CMDC shows the ADC dialog and returns here. Example:
            // if only motorRunning is true, the result is ODT, this test is false, and the generic
            // dialog below appears.
            if (isCheckedOk != ServiceResult.Ok)
            {
                if (currentInjection.AsBoolean() || IsMotorInFlux() || this.IsADCAssignedToContinious() || this.IsFLUisInContinuousState()
                    || IsCommandActiveInAnotherChannel())
                {
                    IFunctionsProvider functionManager = systemDevice.functionManager;
                    MsgConf messageDialogBoxConf =
                        new MsgConf(MsgIco.Warning, MsgStyle.CriticalMessage, MsgBt.Ok,
                                    ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CONFIG_HEADER);
                    List<string> message = new List<string>();
                    message.Add(ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CT);
                    functionManager.DisplayMessageDialogBox(messageDialogBoxConf, message);
                    return isCheckedOk;
                }
            }
            // Reached with ODT only for refusals that the second test did not match, such as motor
            // running, autotune running or forcedLocal, or a state that changed between the two
            // reads.
            if ((isCheckedOk != ServiceResult.Ok) && (safetyMsgs != null))
            {
                IFunctionsProvider functionManager = systemDevice.functionManager;
                MsgConf messageDialogBoxConf =
                    new MsgConf(MsgIco.Warning, MsgStyle.CriticalMessage, MsgBt.Ok,
                                ATV71SystemCommonServices.Properties.Resources.AUTHORIZED_OPERATION_HEADER);
                List<string> message = new List<string>();
                message.Add(ATV71SystemCommonServices.Properties.Resources.AUTHORIZED_OPERATION_TEXT);
                functionManager.DisplayMessageDialogBox(messageDialogBoxConf, message);
            }
            return isCheckedOk;
        }

        /// <summary>
        /// Refuses in synchro mode while the control panel is active and deviceControledByPS3 is
        /// false. The dialog test repeats the last two conditions, so the dialog shows exactly when
        /// the check refuses.
        /// </summary>
        private ServiceResult RunCommandPanel(string serviceId, params object[] serviceArgs)
        {
            ServiceResult isCheckedOk = ServiceResult.Ok;
            if (systemDevice.IsInSynchroMode &&
                this.isControlPanelActive.AsBoolean() && !this.deviceControledByPS3.AsBoolean())
            {
                isCheckedOk = ServiceResult.ODT;
            }
            if (isCheckedOk != ServiceResult.Ok && this.isControlPanelActive.AsBoolean() && !this.deviceControledByPS3.AsBoolean())
            {
                IFunctionsProvider functionManager = systemDevice.functionManager;
                MsgConf messageDialogBoxConf =
                    new MsgConf(MsgIco.Warning, MsgStyle.CriticalMessage, MsgBt.Ok,
                                ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CONFIG_HEADER);
                List<string> message = new List<string>();
                message.Add(ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CT);
                functionManager.DisplayMessageDialogBox(messageDialogBoxConf, message);
                #region implementation SCT2
                //Active the command lost request in SCT
                if (null == commandDisconnect)
                {
                    commandDisconnect =
                    ElementPath.GetExistingAttribute(string.Format(_CommandPanelDisconnectAttributeFullPath, kernel.DomainId), kernel);
                }
                // On refusal, commandDisconnect is set true after the dialog. It is resolved first
                // if the constructor could not resolve it, and that lookup requires kernel to be
                // set.
                commandDisconnect.ChangeFrom(this, true);
                return isCheckedOk;
                #endregion
            }
            return isCheckedOk;
        }

        private ServiceResult InactiveCommandPanel(string serviceId, params object[] serviceArgs)
        {
            ServiceResult isCheckedOk = ServiceResult.Ok;

            // Under global communication loss the whole check is skipped, and the result is Ok
            // with no dialog.
            bool globalLoss = false;
            if (CommunicationServiceTools != null)
            {
                globalLoss = CommunicationServiceTools.HasGlobalCommunicationLoss;
            }

            if (!globalLoss)
            {
                // Returns Ok with no dialog unless ADC is continuous, TCT is at LEL or PFO, HMIS
                // is at FLU, or FLU is continuous. The FLU device read runs only when the three
                // model checks before it are false.
                if ((!(IsADCAssignedToContinious() || IsTCTSetToLevel() || IsMotorInFlux() || IsFLUisInContinuousState())))
                {
                    return isCheckedOk;
                }
                // any process needed if the administrative state was updated to Disconnected outside of drive
                if (isControlPanelActive.AsBoolean())
                {
                    #region implementation SCT2
                    // Only when the attribute is present and false can this branch refuse. While
                    // the attribute is null, for example before any ActivateCommandPanel call, or
                    // while it is true, the else branch runs and always returns Ok.
                    if (null != InactiveCommandInFirmwareInCompatibleModeAtt &&
                        !InactiveCommandInFirmwareInCompatibleModeAtt.AsBoolean())
                    {
                        // ADC continuous or HMIS flux refuses only when local mode is not forced,
                        // but FLU continuous refuses regardless. In each case the confirm dialog
                        // is shown and ODT is returned.
                        if (((IsADCAssignedToContinious() || IsMotorInFlux()) && !localModeForced.AsBoolean()) ||
                            IsFLUisInContinuousState())
                        {
                            IList<string> messages = new List<string>();
                            messages.Add(ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CONFIG_HEADER);
                            messages.Add(ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CONFIG);
                            systemDevice.functionManager.DisplayComplexDialogBox("ConfirmDialogBoxADC", messages);
                            isCheckedOk = ServiceResult.ODT;
                            return isCheckedOk;
                        }
                        else if (IsTCTSetToLevel() && !isPanelShown)
                        {
                            // TCT is at level and the warning has not been shown yet. Under forced
                            // local mode the disconnect is allowed without any dialog; otherwise
                            // the user's answer decides.
                            object[] res = null;
                            if (!localModeForced.AsBoolean())
                            {
                                res = systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("InactiveSafetyWarning");
                            }
                            else
                            {
                                isCheckedOk = ServiceResult.Ok;
                                return isCheckedOk;
                            }
                            // The check accepts only when the first result element has the text
                            // "1": it returns Ok and marks the warning as shown. A null result or
                            // any other answer refuses with ODT. When none of these branches
                            // matches, the method falls through and returns Ok.
                            if (null != res && res[0].ToString() == "1")
                            {
                                isCheckedOk = ServiceResult.Ok;
                                isPanelShown = true;
                            }
                            else
                            {
                                isCheckedOk = ServiceResult.ODT;
                            }
                            return isCheckedOk;
                        }
                    }
                    else
                    {
                        // ADC continuous counts here only when the attribute exists, while FLU
                        // continuous always counts.
                        if ((null != InactiveCommandInFirmwareInCompatibleModeAtt && IsADCAssignedToContinious()) ||
                            this.IsFLUisInContinuousState())
                        {
                            // The return value of the dialog is not read, so the ADC factory value
                            // is written whatever the user answers. WriteParameter reaches the
                            // device only in synchro mode.
                            if (IsADCAssignedToContinious())
                            {
                                IList<string> messages = new List<string>();
                                messages.Add(ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CONFIG_HEADER);
                                messages.Add(ATV71SystemCommonServices.Properties.Resources.DCINJECTION_DISABLE);
                                systemDevice.functionManager.DisplayComplexDialogBox("ConfirmDialogBoxADC", messages);
                                WriteParameter(ADC_PARAMETER_NAME, true);
                            }
                            // FLU is read from the device again here, and after the dialog it is
                            // reset to its factory value in the same way as ADC.
                            if (this.IsFLUisInContinuousState())
                            {
                                IList<string> messages = new List<string>();
                                messages.Add(ATV71SystemCommonServices.Properties.Resources.ADC_PARAM_CONFIG_HEADER);
                                messages.Add(ATV71SystemCommonServices.Properties.Resources.FLU_DISABLE);
                                systemDevice.functionManager.DisplayComplexDialogBox("ConfirmDialogBoxADC", messages);
                                WriteParameter(FLU_PARAMETER_NAME, true);
                            }
                        }
                        // Shows the forced-local variant of the warning once. The answer only
                        // decides whether isPanelShown is set, and the result is Ok either way.
                        if (IsTCTSetToLevel() && !isPanelShown)
                        {
                            object[] res = null;
                            res = systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("InactiveSafetyWarningForcedLocal");
                            if (null != res && res[0].ToString() == "1")
                            {
                                isPanelShown = true;
                            }
                        }

                        isCheckedOk = ServiceResult.Ok;
                    }
                    #endregion
                }
                else if (IsTCTSetToLevel() && !isPanelShown)
                {
                    // The control panel is inactive: the forced-local warning is shown once
                    // without reading its answer, marked as shown, and the disconnect is allowed.
                    systemDevice.functionManager.DisplayComplexDialogBoxNoBorder("InactiveSafetyWarningForcedLocal");
                    isPanelShown = true;
                    isCheckedOk = ServiceResult.Ok;
                }
            }
            return isCheckedOk;
        }

        /// <summary>
        /// Outside synchro mode the result is Ok. In synchro mode, unlike the other checks, an
        /// inactive control panel refuses. A fault and HMIS at NST or FST also refuse, as do the
        /// gates shared with ChecksGatingOnStates except autotune running and forcedLocal.
        /// </summary>
        private ServiceResult AutotuneAutorization(string serviceId, params object[] serviceArgs)
        {
            ServiceResult isCheckedOk;
            if (systemDevice.IsInSynchroMode)
            {
                if (this.motorRunning.AsBoolean() || this.currentInjection.AsBoolean()
                        || this.inFault.AsBoolean() || this.IsADCAssignedToContinious()
                        || this.IsFLUisInContinuousState() || this.IsMotorInFlux() || IsMotorInNSTOrFST() || !this.isControlPanelActive.AsBoolean())
                {
                    isCheckedOk = ServiceResult.ODT;
                }
                else
                {
                    isCheckedOk = ServiceResult.Ok;
                }
            }
            else
            {
                isCheckedOk = ServiceResult.Ok;
            }

            // Every refusal shows the generic authorized-operation dialog.
            if (isCheckedOk != ServiceResult.Ok)
            {
                IFunctionsProvider functionManager = systemDevice.functionManager;
                MsgConf messageDialogBoxConf =
                    new MsgConf(MsgIco.Warning, MsgStyle.CriticalMessage, MsgBt.Ok,
                                ATV71SystemCommonServices.Properties.Resources.AUTHORIZED_OPERATION_HEADER);

                List<string> message = new List<string>();
                message.Add(ATV71SystemCommonServices.Properties.Resources.AUTHORIZED_OPERATION_TEXT);
                functionManager.DisplayMessageDialogBox(messageDialogBoxConf, message);
            }
            return isCheckedOk;
        }

        /// <summary>
        /// Determines whether [is motor in flu].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is motor in flu]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsMotorInFlux()
        {
            #region initialize parameters
            // Follows the same lazy chain as GetRAMParameter but ends in the CommandPanel
            // configuration. commandConfig and hmisParameter are shared with IsMotorInNSTOrFST,
            // and the model must resolve because commandConfig is used without a null check.
            if (provider == null)
            {
                provider =
                    kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH,
                                                                                             kernel.DomainId));
            }
            if (provider != null && commandConfig == null)
            {
                commandConfig = provider.GetModel(DEVICE_PARAMETERS).GetConfiguration("CommandPanel");
            }

            if (hmisParameter == null)
            {
                hmisParameter = commandConfig.GetParameter(HMIS_PARAMETER_NAME);
            }
            #endregion
            // Compares the HMIS value held in the model, not a device read; only the exact text
            // FLU gives true.
            return (hmisParameter.GetAttribute(VALUE_ATTRIBUTE).AsString().Equals(FLU_PARAMETER_NAME));
        }

        private bool IsMotorInNSTOrFST()
        {
            #region initialize parameters
            if (provider == null)
            {
                provider =
                    kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH,
                                                                                             kernel.DomainId));
            }
            if (provider != null && commandConfig == null)
            {
                commandConfig = provider.GetModel(DEVICE_PARAMETERS).GetConfiguration("CommandPanel");
            }

            if (hmisParameter == null)
            {
                hmisParameter = commandConfig.GetParameter(HMIS_PARAMETER_NAME);
            }
            #endregion
            // True when the HMIS value reads FST or NST; the Value attribute is fetched again for
            // each comparison.
            return ((hmisParameter.GetAttribute(VALUE_ATTRIBUTE).AsString().Equals(FST_PARAMETER_NAME))
                || (hmisParameter.GetAttribute(VALUE_ATTRIBUTE).AsString().Equals(NST_PARAMETER_NAME)));
        }

        private bool IsTCTSetToLevel()
        {
            #region initialize parameters
            if (provider == null)
            {
                provider =
                    kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH,
                                                                                             kernel.DomainId));
            }
            if (provider != null && ramConf == null)
            {
                ramConf = provider.GetModel(DEVICE_PARAMETERS).GetConfiguration(RAM_CONFIGURATION);
            }

            // TCT comes from the RAM configuration and is cached after the first call.
            if (tctParameter == null)
            {
                tctParameter = ramConf.GetParameter(TCT_PARAMETER_NAME);
            }
            #endregion
            // Compares only the model value; both LEL and PFO count as level.
            return ((tctParameter.GetAttribute(VALUE_ATTRIBUTE).AsString().Equals(TCT_VALUE_LEVEL)) ||
                    (tctParameter.GetAttribute(VALUE_ATTRIBUTE).AsString().Equals(FORWARD_PRTY)));
        }

        /// <summary>
        /// Null-tolerant variant of GetRAMParameter: when the provider or the RAM configuration
        /// cannot be resolved, it returns null instead of throwing. The device-read helpers check
        /// for that null before they read.
        /// </summary>
        private IParameter GetParameter(string parameterID)
        {
            IParameter parameter = null;

            if (provider == null)
            {
                provider =
                    kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH,
                                                                                             kernel.DomainId));
            }
            if (provider != null && ramConf == null)
            {
                ramConf = provider.GetModel(DEVICE_PARAMETERS).GetConfiguration(RAM_CONFIGURATION);
            }

            if ((parameter == null) && (this.ramConf != null))
            {
                parameter = ramConf.GetParameter(parameterID);
            }

            return parameter;
        }

        /// <summary>
        /// Model-only CMDC check. It is null-safe at every step, returns false when any piece is
        /// missing, and shares cmdcParameter with IsCommandActiveInAnotherChannel.
        /// </summary>
        private bool IsCommandActiveByHMIChannel()
        {
            bool isCommandActiveOnHMIChannel = false;
            IAttribute commandChannelValueAttribute = null;

            if (provider == null)
            {
                provider =
                    kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH,
                                                                                             kernel.DomainId));
            }
            if (provider != null && ramConf == null)
            {
                ramConf = provider.GetModel(DEVICE_PARAMETERS).GetConfiguration(RAM_CONFIGURATION);
            }

            if (cmdcParameter == null && ramConf != null)
            {
                cmdcParameter = ramConf.GetParameter(CMDC_PARAMETER_NAME);
            }

            if (cmdcParameter != null)
            {
                commandChannelValueAttribute = cmdcParameter.GetAttribute(VALUE_ATTRIBUTE);
            }

            if (commandChannelValueAttribute != null)
            {
                isCommandActiveOnHMIChannel = commandChannelValueAttribute.AsString().Equals(CMDC_VALUE_LCC);
            }

            return isCommandActiveOnHMIChannel;
        }

        private bool IsFLUisInContinuousState()
        {
            bool isContiniousState = false;
            bool globalLoss = false;
            IAttribute fluValueAttribute = null;
            // Returns false without consulting the model when the tools are missing, the device is
            // offline or under global loss, or Connect fails, even if the cached FLU value is FCT.
            if (CommunicationServiceTools != null)
            {
                globalLoss = CommunicationServiceTools.HasGlobalCommunicationLoss;
                if (systemDevice.IsInSynchroMode)
                {
                    if (!globalLoss && CommunicationServiceTools.Connect())
                    {
                        try
                        {
                            // The read proceeds whatever LockDevice returns; the finally block
                            // releases the lock only if one is held.
                            CommunicationServiceTools.LockDevice(LockStates.Read);
                            if (fluParameter == null)
                            {
                                fluParameter = GetParameter(FLU_PARAMETER_NAME);
                            }

                            if (fluParameter != null)
                            {

                                object val = null;
                                val = communicationServiceTools.ReadFunction(fluParameter);
                                // A non-null device value is written into the model's Value
                                // attribute before the comparison. A null read leaves
                                // fluValueAttribute null and the result false. Example: a read
                                // whose string form is FCT gives true.
                                if (val != null)
                                {
                                    fluValueAttribute = fluParameter.GetAttribute(VALUE_ATTRIBUTE);
                                    fluValueAttribute.ChangeFrom(this, val);
                                }
                                if (fluValueAttribute != null)
                                {
                                    isContiniousState = fluValueAttribute.AsString().Equals(FLU_CONTINIOUS);
                                }


                            }


                        }
                        finally
                        {
                            if (CommunicationServiceTools.DeviceIsLocked)
                            {
                                CommunicationServiceTools.UnlockDevice();
                            }
                            CommunicationServiceTools.Disconnect();
                        }
                    }
                }
            }
            return isContiniousState;
        }

        private bool IsCommandActiveInAnotherChannel()
        {
            bool isCommandActiveOnHMIChannel = false;
            bool globalLoss = false;
            IAttribute commandChannelValueAttribute = null;
            // Follows the same connect, lock, read, store and compare sequence as
            // IsFLUisInContinuousState, applied to CMDC; the result is true when the device's CMDC
            // equals LCC.
            if (CommunicationServiceTools != null)
            {
                globalLoss = CommunicationServiceTools.HasGlobalCommunicationLoss;
                if (systemDevice.IsInSynchroMode)
                {
                    if (!globalLoss && CommunicationServiceTools.Connect())
                    {
                        try
                        {
                            CommunicationServiceTools.LockDevice(LockStates.Read);
                            if (cmdcParameter == null)
                            {
                                cmdcParameter = GetParameter(CMDC_PARAMETER_NAME);
                            }

                            if (cmdcParameter != null)
                            {

                                object val = null;
                                val = communicationServiceTools.ReadFunction(cmdcParameter);
                                if (val != null)
                                {
                                    // The device value updates the cached model attribute, which
                                    // IsCommandActiveByHMIChannel also reads afterwards.
                                    commandChannelValueAttribute = cmdcParameter.GetAttribute(VALUE_ATTRIBUTE);
                                    commandChannelValueAttribute.ChangeFrom(this, val);
                                }
                                if (commandChannelValueAttribute != null)
                                {
                                    isCommandActiveOnHMIChannel = commandChannelValueAttribute.AsString().Equals(CMDC_VALUE_LCC);
                                }

                            }
                        }
                        finally
                        {
                            if (CommunicationServiceTools.DeviceIsLocked)
                            {
                                CommunicationServiceTools.UnlockDevice();
                            }
                            CommunicationServiceTools.Disconnect();
                        }
                    }
                }
            }
            return isCommandActiveOnHMIChannel;
        }

        private bool IsADCAssignedToContinious()
        {
            #region initialize parameters
            if (provider == null)
            {
                provider =
                    kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH,
                                                                                             kernel.DomainId));
            }
            if (provider != null && ramConf == null)
            {
                ramConf = provider.GetModel(DEVICE_PARAMETERS).GetConfiguration(RAM_CONFIGURATION);
            }
            // Fills the adcParameter cache shared with writeADCParameterOnline, so once this has
            // run, that method writes on its first call. ramConf must already resolve here.
            if (null == adcParameter)
            {
                adcParameter = ramConf.GetParameter(ADC_PARAMETER_NAME);
            }
            #endregion
            // Compares only the model value; the exact text CT gives true.
            return (adcParameter.GetAttribute(VALUE_ATTRIBUTE).AsString().Equals(ADC_CONTINIOUS));
        }
    }
}
