/*
 * Builds the catalogue of topology modules for ATV71 drives, for the option boards in two slots
 * and for the encoder board. Each module pairs an identifier with the attribute that names the
 * module to load and with the identification values that select it: reference patterns, firmware
 * version, standard or expert mode, and card or hardware type. Static tables list the identifiers
 * and the factories that produce each TopologyParameter list. The register methods walk those
 * tables, format the attribute paths with "Drive" and the slot ids, and append TopologyModule
 * objects to the inherited topologyModulesList. RegisterTopologyData then calls BeforeExecute,
 * which fills an empty drive mode attribute from the environment switch mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DD.SysDev.System;
using DD.SysDev;
using ParametersManager.Valorizations.Attributes;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.Topology
{
    /// <summary>
    /// Specialises the base module lookup by supplying the ATV71 topology data. The base class
    /// receives the owner brick and holds topologyModulesList and systemDevice, which the methods
    /// below use.
    /// </summary>
    class ATV71GetDevicesModulesToLoad : GetDevicesModulesToLoad
    {
        #region ParameterPaths

        private const string _TemporaryIdentificationParameterPath = "MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|";

        /// <summary>
        /// The {0} placeholder appears three times and is always formatted with _Atv71DrivePathId.
        /// With "Drive" the result is
        /// MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference, which is read
        /// through _DriveAtv71_ReferencePath.
        /// </summary>
        private const string _TemporaryReferenceAttributePath =
                           "MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Reference";

        /// <summary>
        /// Formatted the same way as the reference path, this gives the ATB#Drive_Version attribute
        /// that every drive factory fills with a one-element version list.
        /// </summary>
        private const string _TemporaryVGPAttributePath =
                           "MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Version";

        /// <summary>
        /// With "Drive" this yields ATB#Drive_IsStandardMode under the same identification
        /// parameter. Every drive configuration below writes its mode string here.
        /// </summary>
        private const string _TemporaryStandarModeAttributePath =
                            "MDL#Topology|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_IsStandardMode";

        /// <summary>
        /// Every drive module registers against the single attribute this template produces. With
        /// "Drive" it becomes MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|ATB#DeviceModuleToLoad.
        /// </summary>
        private const string _DriveModuleToLoadAttributePath =
                            "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|ATB#DeviceModuleToLoad";

        /// <summary>
        /// These two strings are the only values written to the IsStandardMode attributes. "YES"
        /// marks the standard variant and "NO" marks the expert variant of the same hardware.
        /// </summary>
        private const string STANDARD_MODE = "YES";
        private const string EXPERT_MODE = "NO";
        #endregion

        #region options card

        /// <summary>
        /// {0} is the drive id and {1} is the slot id such as "RsxOB1". For slot 1 this gives
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_CardType.
        /// </summary>
        private const string _OptionBoardCardTypeAttributePath =
                        "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|PRM#{1}_Identification|ATB#{1}_CardType";

        /// <summary>
        /// This has the same shape as the card type path but ends in ATB#{1}_ATVIMC_TYPE. Only
        /// OptionBoardIMC uses it, so the IMC boards are distinguished by this attribute instead of
        /// by the card type.
        /// </summary>
        private const string _OptionBoardIMCTypeAttributePath =
                "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|PRM#{1}_Identification|ATB#{1}_ATVIMC_TYPE";

        /// <summary>
        /// Both the regular option board factory and the IMC factory write their mode value under
        /// this slot-specific path.
        /// </summary>
        private const string _OptionBoardStandardModeAttributePath =
                        "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|PRM#{1}_Identification|ATB#{1}_IsStandardMode";
        /// <summary>
        /// The module-to-load attribute exists per slot, because the slot id is part of the path.
        /// The regular and the IMC tables for the same slot therefore register against the same
        /// attribute.
        /// </summary>
        private const string _OptionBoardModuleToLoadAttributePath =
                        "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|ATB#DeviceModuleToLoad";

        #endregion

        #region encoder card

        /// <summary>
        /// With the drive id and "RsxEB" this gives
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_HardwareType.
        /// </summary>
        private const string _EncoderBoardHardwareTypeAttributePath =
                        "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|PRM#{1}_Identification|ATB#{1}_HardwareType";
        /// <summary>
        /// The encoder has one fixed path id and no slot, so every encoder module shares this one
        /// module-to-load attribute.
        /// </summary>
        private const string _EncoderBoardModuleToLoadAttributePath =
                "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|CFG#{1}_Temp|ATB#DeviceModuleToLoad";

        #endregion

        #region Table

        /// <summary>
        /// One row of driveTab: a module identifier and the factory that builds its identification
        /// parameters.
        /// </summary>
        struct drivePair
        {
            /// <summary>
            /// This holds a method group, not its result, so the parameter list is built only when
            /// RegisterDriveTopologyData invokes it.
            /// </summary>
            public DriveConfiguration driveConfigurationMethod;
            public string topologyId;

            /// <summary>
            /// A struct constructor must assign both fields before it returns, and it does so in
            /// either order.
            /// </summary>
            public drivePair(string topologyId, DriveConfiguration driveConfigurationMethod)
            {
                this.topologyId = topologyId;
                this.driveConfigurationMethod = driveConfigurationMethod;
            }

            /// <summary>
            /// Each factory returns a non-generic IEnumerable. In practice this is a List of
            /// TopologyParameter, which TopologyConfiguration receives unchanged.
            /// </summary>
            public delegate IEnumerable DriveConfiguration();
        }

        /// <summary>
        /// One row of the option board or encoder tables. For encoder boards, cardType carries the
        /// hardware type value instead of a card type.
        /// </summary>
        private class topologyPair
        {
            public string topologyId;
            public string cardType;
            /// <summary>
            /// The default is expert mode ("NO"), so rows built with the two-argument constructor
            /// register as expert variants. This includes every encoder row and the option boards
            /// that have no ".Standard" entry.
            /// </summary>
            public string standardMode = EXPERT_MODE;

            public topologyPair(string topo, string cardType)
            {
                topologyId = topo;
                this.cardType = cardType;
            }

            /// <summary>
            /// Used by the ".Standard" rows, which pass STANDARD_MODE so that the same card type
            /// can map to a second module identifier.
            /// </summary>
            public topologyPair(string topo, string cardType, string isStandardMode)
            {
                topologyId = topo;
                this.cardType = cardType;
                this.standardMode = isStandardMode;
            }

        }

        /// <summary>
        /// This mirrors topologyPair for the IMC boards, whose selecting value is the IMC type
        /// letter instead of a numeric card type.
        /// </summary>
        private class topologyPairIMC
        {
            public string topologyId;
            public string imcType;
            /// <summary>
            /// As in topologyPair, this defaults to "NO", so the two IMC rows without a third
            /// argument are expert variants.
            /// </summary>
            public string standardMode = EXPERT_MODE;

            public topologyPairIMC(string topo, string type)
            {
                topologyId = topo;
                imcType = type;
            }

            public topologyPairIMC(string topo, string type, string isStandardMode)
            {
                topologyId = topo;
                imcType = type;
                this.standardMode = isStandardMode;
            }

        }

        #endregion

        #region Drive Version

        /// <summary>
        /// These version strings are written as one-element lists to the drive version attribute.
        /// Each one is used by both the expert and the standard factory of its version.
        /// </summary>
        private const string Drive_V11_VERSION = "V1.1IEXX";
        private const string Drive_V12_VERSION = "V1.2IEXX";
        private const string Drive_V16_VERSION = "V1.6IEXX";
        private const string Drive_V25_VERSION = "V2.5IEXX";
        private const string Drive_V27_VERSION = "V2.7IEXX";
        private const string Drive_V33_VERSION = "V3.3IEXX";

        /// <summary>
        /// These versions pair with the Fusion list (V5.7) or the RSX list (V6.1, V6.5), not with
        /// DriveAtv71_Reference.
        /// </summary>
        private const string Drive_V57_VERSION = "V5.7IEXX";
        private const string Drive_V61_VERSION = "V6.1IEXX";
        private const string Drive_V65_VERSION = "V6.5IEXX";

        // "ProWide"
        private const string Drive_V29_VERSION = "V2.9IEXX.VHP";

        // "WaterCooled"
        private const string Drive_V41_VERSION = "V4.1IEXX.WC";
        // Size 5A
        private const string Drive_V36_VERSION = "V3.6IEXX.Size5A";

        // "_Eng1"
        private const string Drive_V13_VERSION = "V1.3IEXX.S383";
        /// <summary>
        /// The S383 versions use DriveAtv71_S383_Reference, except V6.7, which uses
        /// DriveAtv71_V67S383_Reference.
        /// </summary>
        private const string Drive_V17_VERSION = "V1.7IEXX.S383";
        private const string Drive_V19_VERSION = "V1.9IEXX.S383";
        private const string Drive_V24_VERSION = "V2.4IEXX.S383";
        private const string Drive_V28_VERSION = "V2.8IEXX.S383";
        private const string Drive_V34_VERSION = "V3.4IEXX.S383";

        private const string Drive_V59_VERSION = "V5.9IEXX.S383";
        private const string Drive_V62_VERSION = "V6.2IEXX.S383";
        private const string Drive_V67_VERSION = "V6.7IEXX.S383";
        #endregion

        #region Drive standard mode
        /// <summary>
        /// These aliases are what the drive factories pass as the mode list. Expert maps to "NO"
        /// and basic maps to "YES", matching the option board rows.
        /// </summary>
        private const string DriveAtv71_ExpertMode = EXPERT_MODE;
        private const string DriveAtv71_BasicMode = STANDARD_MODE;
        #endregion

        #region Drives

        #region Standard Mode
        /// <summary>
        /// Maps each drive module identifier to its factory. Identifiers ending in ".Standard" call
        /// the *_Standard factory, which differs only in writing "YES" as the mode. The factories
        /// read reference lists declared further down, and they run only when
        /// RegisterDriveTopologyData invokes them, after all static initializers have finished, so
        /// this ordering works.
        /// </summary>
        private static readonly drivePair[] driveTab = new drivePair[]
        {
            new drivePair("Atv71Dtm.Drive.V1.1IEXX", DriveV11),
            new drivePair("Atv71Dtm.Drive.V1.2IEXX", DriveV12),
            new drivePair("Atv71Dtm.Drive.V1.6IEXX", DriveV16),
            new drivePair("Atv71Dtm.Drive.V2.5IEXX", DriveV25),
            new drivePair("Atv71Dtm.Drive.V2.7IEXX", DriveV27),
            new drivePair("Atv71Dtm.Drive.V3.3IEXX", DriveV33),
            new drivePair("Atv71Dtm.Drive.V2.9IEXX.VHP", DriveV29),
            new drivePair("Atv71Dtm.Drive.V4.1IEXX.WC", DriveV41),
            new drivePair("Atv71Dtm.Drive.V3.6IEXX.Size5A", DriveV36),
             new drivePair("Atv71Dtm.Drive.V5.7IEXX", DriveV57),
            new drivePair("Atv71Dtm.Drive.V6.1IEXX", DriveV61),
            new drivePair("Atv71Dtm.Drive.V6.5IEXX", DriveV65),

            new drivePair("Atv71Dtm.Drive.V1.3IEXX.S383", DriveV13),
            new drivePair("Atv71Dtm.Drive.V1.7IEXX.S383", DriveV17),
            new drivePair("Atv71Dtm.Drive.V1.9IEXX.S383", DriveV19),
            new drivePair("Atv71Dtm.Drive.V2.4IEXX.S383", DriveV24),
            new drivePair("Atv71Dtm.Drive.V2.8IEXX.S383", DriveV28),
            new drivePair("Atv71Dtm.Drive.V3.4IEXX.S383", DriveV34),
            new drivePair("Atv71Dtm.Drive.V5.9IEXX.S383", DriveV59),
            new drivePair("Atv71Dtm.Drive.V6.2IEXX.S383", DriveV62),
            new drivePair("Atv71Dtm.Drive.V6.7IEXX.S383", DriveV67),

            new drivePair("Atv71Dtm.Drive.V1.3IEXX.S383.Standard", DriveV13_Standard),
            new drivePair("Atv71Dtm.Drive.V1.7IEXX.S383.Standard", DriveV17_Standard),
            new drivePair("Atv71Dtm.Drive.V1.9IEXX.S383.Standard", DriveV19_Standard),
            new drivePair("Atv71Dtm.Drive.V2.4IEXX.S383.Standard", DriveV24_Standard),
            new drivePair("Atv71Dtm.Drive.V2.8IEXX.S383.Standard", DriveV28_Standard),
            new drivePair("Atv71Dtm.Drive.V3.4IEXX.S383.Standard", DriveV34_Standard),
            new drivePair("Atv71Dtm.Drive.V5.9IEXX.S383.Standard", DriveV59_Standard),
            new drivePair("Atv71Dtm.Drive.V6.2IEXX.S383.Standard", DriveV62_Standard),
            new drivePair("Atv71Dtm.Drive.V6.7IEXX.S383.Standard", DriveV67_Standard),

            new drivePair("Atv71Dtm.Drive.V1.6IEXX.Standard", DriveV16_Standard),
            new drivePair("Atv71Dtm.Drive.V1.1IEXX.Standard", DriveV11_Standard),
            new drivePair("Atv71Dtm.Drive.V1.2IEXX.Standard", DriveV12_Standard),
            new drivePair("Atv71Dtm.Drive.V2.5IEXX.Standard", DriveV25_Standard),
            new drivePair("Atv71Dtm.Drive.V2.7IEXX.Standard", DriveV27_Standard),
            new drivePair("Atv71Dtm.Drive.V3.3IEXX.Standard", DriveV33_Standard),

            new drivePair("Atv71Dtm.Drive.V2.9IEXX.Standard", DriveV29_Standard),
            new drivePair("Atv71Dtm.Drive.V4.1IEXX.Standard", DriveV41_Standard),
            new drivePair("Atv71Dtm.Drive.V3.6IEXX.Standard", DriveV36_Standard),
            new drivePair("Atv71Dtm.Drive.V5.7IEXX.Standard", DriveV57_Standard),
            new drivePair("Atv71Dtm.Drive.V6.1IEXX.Standard", DriveV61_Standard),
            new drivePair("Atv71Dtm.Drive.V6.5IEXX.Standard", DriveV65_Standard)
        };

        #endregion

        #endregion

        #region Applicable drive references

        /// <summary>
        /// Reference patterns for the base drive versions (V1.1 to V3.3), written by DriveVxx under
        /// ATB#Drive_Reference. The entries are passed on as-is. This class does not interpret the
        /// '*' characters.
        /// </summary>
        private static readonly List<string> DriveAtv71_Reference = new List<string>()
        {
            "ATV71H037M3*",
            "ATV71H075M3*",
            "ATV71HU15M3*",
            "ATV71HU22M3*",
            "ATV71HU30M3*",
            "ATV71HU40M3*",
            "ATV71HU55M3*",
            "ATV71HU75M3*",
            "ATV71HD11M3*",
            "ATV71HD15M3*",
            "ATV71HD18M3*",
            "ATV71HD22M3*",
            "ATV71HD30M3*",
            "ATV71HD37M3*",
            "ATV71HD45M3*",
            "ATV71HD55M3*",
            "ATV71HD75M3*",
            "ATV71*075N4*",
            "ATV71*U15N4*",
            "ATV71*U22N4*",
            "ATV71*U30N4*",
            "ATV71*U40N4*",
            "ATV71*U55N4*",
            "ATV71*U75N4*",
            "ATV71*D11N4*",
            "ATV71*D15N4*",
            "ATV71*D18N4*",
            "ATV71*D22N4*",
            "ATV71*D30N4*",
            "ATV71*D37N4*",
            "ATV71*D45N4*",
            "ATV71*D55N4*",
            "ATV71*D75N4*",
            "ATV71*D90N4*",
            "ATV71*C11N4*",
            "ATV71*C13N4*",
            "ATV71*C16N4*",
            "ATV71*C20N4*",
            "ATV71*C25N4*",
            "ATV71*C28N4*",
            "ATV71*C31N4*",
            "ATV71*C40N4*",
            "ATV71*C50N4*",
            "ATV71HU22Y",
            "ATV71HU30Y",
            "ATV71HU40Y",
            "ATV71HU55Y",
            "ATV71HU75Y",
            "ATV71HD11Y",
            "ATV71HD15Y",
            "ATV71HD18Y",
            "ATV71HD22Y",
            "ATV71HD30Y",
            "ATV71HD37Y",
            "ATV71HD45Y",
            "ATV71HD55Y",
            "ATV71HD75Y",
            "ATV71*D90*",
            "ATV71*C*11*",
            "ATV71*C*13*",
            "ATV71*C*16*",
            "ATV71*C*20*",
            "ATV71HC25Y",
            "ATV71HC31Y",
            "ATV71HC40Y",
            "ATV71HC50Y",
            "ATV71*C*63*"
        };

        /// <summary>
        /// Reference patterns used only by DriveV29 and DriveV29_Standard, written under the
        /// separate ATB#Drive_Reference_VHP attribute.
        /// </summary>
        private static readonly List<string> DriveAtv71_VHP_Reference = new List<string>()
        {
            "ATV71EC63Y*",
            "ATV71EC80Y*",
            "ATV71EM10Y*",
            "ATV71EM12Y*",
            "ATV71EM15Y*",
            "ATV71EM18Y*",
            "ATV71EM20Y*",
            "ATV71EC50N4*",
            "ATV71EC63N4*",
            "ATV71EC71N4*",
            "ATV71EC90N4*",
            "ATV71EM11N4*",
            "ATV71EM13N4*",
        };

        /// <summary>
        /// Reference list for the V4.1 factories, written under ATB#Drive_Reference_WaterC instead
        /// of the common reference attribute.
        /// </summary>
        private static readonly List<string> DriveAtv71_Water_Cooled_Reference = new List<string>()
        {
            "ATV71QC11Y",
            "ATV71QC13Y",
            "ATV71QC16Y",
            "ATV71QC20Y",
            "ATV71QC25Y",
            "ATV71QC31Y",
            "ATV71QC40Y",
            "ATV71QC50Y",
            "ATV71QC63Y",
            "ATV71QD90N4*",
            "ATV71QC11N4*",
            "ATV71QC13N4*",
            "ATV71QC16N4*",
            "ATV71QC20N4*",
            "ATV71QC25N4*",
            "ATV71QC28N4*",
            "ATV71QC31N4*",
            "ATV71QC40N4*",
            "ATV71QC50N4*"
        };

        /// <summary>
        /// Reference list for the V3.6 factories, written under ATB#Drive_Reference_Size5A.
        /// </summary>
        private static readonly List<string> DriveAtv71_Size5A_Reference = new List<string>()
        {
            "ATV71HU15S6X",
            "ATV71HU22S6X",
            "ATV71HU30S6X",
            "ATV71HU40S6X",
            "ATV71HU55S6X",
            "ATV71HU75S6X"
        };
        /// <summary>
        /// Reference list shared by the S383 versions from V1.3 through V6.2, written by DriveS383
        /// under ATB#Drive_Reference_S383.
        /// </summary>
        private static readonly List<string> DriveAtv71_S383_Reference = new List<string>()
        {
            "ATV71H037M3*383",
            "ATV71H075M3*383",
            "ATV71HU15M3*383",
            "ATV71HU22M3*383",
            "ATV71HU30M3*383",
            "ATV71HU40M3*383",
            "ATV71HU55M3*383",
            "ATV71HU75M3*383",
            "ATV71HD11M3*383",
            "ATV71HD15M3*383",
            "ATV71HD18M3X383",
            "ATV71HD22M3X383",
            "ATV71HD30M3X383",
            "ATV71HD37M3X383",
            "ATV71HD45M3X383",
            "ATV71HD55M3X383",
            "ATV71HD75M3X383",
            "ATV71H075N4*383",
            "ATV71HU15N4*383",
            "ATV71HU22N4*383",
            "ATV71HU30N4*383",
            "ATV71HU40N4*383",
            "ATV71HU55N4*383",
            "ATV71HU75N4*383",
            "ATV71HD11N4*383",
            "ATV71HD15N4*383",
            "ATV71HD18N4*383",
            "ATV71HD22N4*383",
            "ATV71HD30N4*383",
            "ATV71HD37N4*383",
            "ATV71HD45N4*383",
            "ATV71HD55N4*383",
            "ATV71HD75N4*383",
            "ATV71HD90N4383",
            "ATV71HC11N4383",
            "ATV71HC13N4383",
            "ATV71HC16N4383",
            "ATV71HC20N4383",
            "ATV71HC25N4383",
            "ATV71HC28N4383",
            "ATV71HC31N4383",
            "ATV71HC40N4383",
            "ATV71HC50N4383"
        };
        /// <summary>
        /// Holds the S383 patterns followed by additional QC/QD 383 entries. It is used only by the
        /// V6.7 factories through DriveV67S383, which writes it under ATB#Drive_Reference_S383_V67.
        /// </summary>
        private static readonly List<string> DriveAtv71_V67S383_Reference = new List<string>()
        {
            "ATV71H037M3*383",
            "ATV71H075M3*383",
            "ATV71HU15M3*383",
            "ATV71HU22M3*383",
            "ATV71HU30M3*383",
            "ATV71HU40M3*383",
            "ATV71HU55M3*383",
            "ATV71HU75M3*383",
            "ATV71HD11M3*383",
            "ATV71HD15M3*383",
            "ATV71HD18M3X383",
            "ATV71HD22M3X383",
            "ATV71HD30M3X383",
            "ATV71HD37M3X383",
            "ATV71HD45M3X383",
            "ATV71HD55M3X383",
            "ATV71HD75M3X383",
            "ATV71H075N4*383",
            "ATV71HU15N4*383",
            "ATV71HU22N4*383",
            "ATV71HU30N4*383",
            "ATV71HU40N4*383",
            "ATV71HU55N4*383",
            "ATV71HU75N4*383",
            "ATV71HD11N4*383",
            "ATV71HD15N4*383",
            "ATV71HD18N4*383",
            "ATV71HD22N4*383",
            "ATV71HD30N4*383",
            "ATV71HD37N4*383",
            "ATV71HD45N4*383",
            "ATV71HD55N4*383",
            "ATV71HD75N4*383",
            "ATV71HD90N4383",
            "ATV71HC11N4383",
            "ATV71HC13N4383",
            "ATV71HC16N4383",
            "ATV71HC20N4383",
            "ATV71HC25N4383",
            "ATV71HC28N4383",
            "ATV71HC31N4383",
            "ATV71HC40N4383",
            "ATV71HC50N4383",
            "ATV71QD90N4383",
            "ATV71QC11N4383",
            "ATV71QC13N4383",
            "ATV71QC16N4383",
            "ATV71QC20N4383",
            "ATV71QC25N4383",
            "ATV71QC28N4383",
            "ATV71QC31N4383",
            "ATV71QC40N4383",
            "ATV71QC50N4383"
        };
        /// <summary>
        /// Combines the base list's entries with the VHP, Size 5A and water-cooled patterns, plus
        /// further patterns containing "E*". DriveFusion writes it under ATB#Drive_Reference_Fusion
        /// for V5.7.
        /// </summary>
        private static readonly List<string> DriveAtv71_Fusion_Reference = new List<string>()
        {
            "ATV71H037M3*",
            "ATV71H075M3*",
            "ATV71HU15M3*",
            "ATV71HU22M3*",
            "ATV71HU30M3*",
            "ATV71HU40M3*",
            "ATV71HU55M3*",
            "ATV71HU75M3*",
            "ATV71HD11M3*",
            "ATV71HD15M3*",
            "ATV71HD18M3*",
            "ATV71HD22M3*",
            "ATV71HD30M3*",
            "ATV71HD37M3*",
            "ATV71HD45M3*",
            "ATV71HD55M3*",
            "ATV71HD75M3*",
            "ATV71*075N4*",
            "ATV71*U15N4*",
            "ATV71*U22N4*",
            "ATV71*U30N4*",
            "ATV71*U40N4*",
            "ATV71*U55N4*",
            "ATV71*U75N4*",
            "ATV71*D11N4*",
            "ATV71*D15N4*",
            "ATV71*D18N4*",
            "ATV71*D22N4*",
            "ATV71*D30N4*",
            "ATV71*D37N4*",
            "ATV71*D45N4*",
            "ATV71*D55N4*",
            "ATV71*D75N4*",
            "ATV71*D90N4*",
            "ATV71*C11N4*",
            "ATV71*C13N4*",
            "ATV71*C16N4*",
            "ATV71*C20N4*",
            "ATV71*C25N4*",
            "ATV71*C28N4*",
            "ATV71*C31N4*",
            "ATV71*C40N4*",
            "ATV71*C50N4*",
            "ATV71HU22Y",
            "ATV71HU30Y",
            "ATV71HU40Y",
            "ATV71HU55Y",
            "ATV71HU75Y",
            "ATV71HD11Y",
            "ATV71HD15Y",
            "ATV71HD18Y",
            "ATV71HD22Y",
            "ATV71HD30Y",
            "ATV71HD37Y",
            "ATV71HD45Y",
            "ATV71HD55Y",
            "ATV71HD75Y",
            "ATV71*D90*",
            "ATV71*C*11*",
            "ATV71*C*13*",
            "ATV71*C*16*",
            "ATV71*C*20*",
            "ATV71HC25Y",
            "ATV71HC31Y",
            "ATV71HC40Y",
            "ATV71HC50Y",
            "ATV71*C*63*",
            "ATV71EC80Y*",
            "ATV71EC63Y*",
            "ATV71EM10Y*",
            "ATV71EM12Y*",
            "ATV71EM15Y*",
            "ATV71EM18Y*",
            "ATV71EM20Y*",
            "ATV71EC50N4*",
            "ATV71EC63N4*",
            "ATV71EC71N4*",
            "ATV71EC90N4*",
            "ATV71EM11N4*",
            "ATV71EM13N4*",
            "ATV71HU15S6X",
            "ATV71HU22S6X",
            "ATV71HU30S6X",
            "ATV71HU40S6X",
            "ATV71HU55S6X",
            "ATV71HU75S6X",
            "ATV71QC11Y",
            "ATV71QC13Y",
            "ATV71QC16Y",
            "ATV71QC20Y",
            "ATV71QC25Y",
            "ATV71QC31Y",
            "ATV71QC40Y",
            "ATV71QC50Y",
            "ATV71QC63Y",
            "ATV71QD90N4*",
            "ATV71QC11N4*",
            "ATV71QC13N4*",
            "ATV71QC16N4*",
            "ATV71QC20N4*",
            "ATV71QC25N4*",
            "ATV71QC28N4*",
            "ATV71QC31N4*",
            "ATV71QC40N4*",
            "ATV71QC50N4*",
            "ATV71EC63Y*E*",
            "ATV71EC80Y*E*",
            "ATV71EM10Y*E*",
            "ATV71EM12Y*E*",
            "ATV71EM15Y*E*",
            "ATV71EM18Y*E*",
            "ATV71EM20Y*E*",
            "ATV71EC50N4*E*",
            "ATV71EC63N4*E*",
            "ATV71EC71N4*E*",
            "ATV71EC90N4*E*",
            "ATV71EM11N4*E*",
            "ATV71EM13N4*E*",
        };

        /// <summary>
        /// Reference list for the V6.1 and V6.5 factories. DriveRSX writes it under
        /// ATB#Drive_Reference_RSX, so it is matched through a different attribute than the Fusion
        /// list.
        /// </summary>
        private static readonly List<string> DriveAtv71_RSX_Reference = new List<string>()
        {
            "ATV71H037M3*",
            "ATV71H075M3*",
            "ATV71HU15M3*",
            "ATV71HU22M3*",
            "ATV71HU30M3*",
            "ATV71HU40M3*",
            "ATV71HU55M3*",
            "ATV71HU75M3*",
            "ATV71HD11M3*",
            "ATV71HD15M3*",
            "ATV71HD18M3*",
            "ATV71HD22M3*",
            "ATV71HD30M3*",
            "ATV71HD37M3*",
            "ATV71HD45M3*",
            "ATV71HD55M3*",
            "ATV71HD75M3*",
            "ATV71*075N4*",
            "ATV71*U15N4*",
            "ATV71*U22N4*",
            "ATV71*U30N4*",
            "ATV71*U40N4*",
            "ATV71*U55N4*",
            "ATV71*U75N4*",
            "ATV71*D11N4*",
            "ATV71*D15N4*",
            "ATV71*D18N4*",
            "ATV71*D22N4*",
            "ATV71*D30N4*",
            "ATV71*D37N4*",
            "ATV71*D45N4*",
            "ATV71*D55N4*",
            "ATV71*D75N4*",
            "ATV71*D90N4*",
            "ATV71*C11N4*",
            "ATV71*C13N4*",
            "ATV71*C16N4*",
            "ATV71*C20N4*",
            "ATV71*C25N4*",
            "ATV71*C28N4*",
            "ATV71*C31N4*",
            "ATV71*C40N4*",
            "ATV71*C50N4*",
            "ATV71HU22Y",
            "ATV71HU30Y",
            "ATV71HU40Y",
            "ATV71HU55Y",
            "ATV71HU75Y",
            "ATV71HD11Y",
            "ATV71HD15Y",
            "ATV71HD18Y",
            "ATV71HD22Y",
            "ATV71HD30Y",
            "ATV71HD37Y",
            "ATV71HD45Y",
            "ATV71HD55Y",
            "ATV71HD75Y",
            "ATV71*D90*",
            "ATV71*C*11*",
            "ATV71*C*13*",
            "ATV71*C*16*",
            "ATV71*C*20*",
            "ATV71HC25Y",
            "ATV71HC31Y",
            "ATV71HC40Y",
            "ATV71HC50Y",
            "ATV71*C*63*",
            "ATV71EC80Y*",
            "ATV71EC63Y*",
            "ATV71EM10Y*",
            "ATV71EM12Y*",
            "ATV71EM15Y*",
            "ATV71EM18Y*",
            "ATV71EM20Y*",
            "ATV71EC50N4*",
            "ATV71EC63N4*",
            "ATV71EC71N4*",
            "ATV71EC90N4*",
            "ATV71EM11N4*",
            "ATV71EM13N4*",
            "ATV71HU15S6X",
            "ATV71HU22S6X",
            "ATV71HU30S6X",
            "ATV71HU40S6X",
            "ATV71HU55S6X",
            "ATV71HU75S6X",
            "ATV71QC11Y",
            "ATV71QC13Y",
            "ATV71QC16Y",
            "ATV71QC20Y",
            "ATV71QC25Y",
            "ATV71QC31Y",
            "ATV71QC40Y",
            "ATV71QC50Y",
            "ATV71QC63Y",
            "ATV71QD90N4*",
            "ATV71QC11N4*",
            "ATV71QC13N4*",
            "ATV71QC16N4*",
            "ATV71QC20N4*",
            "ATV71QC25N4*",
            "ATV71QC28N4*",
            "ATV71QC31N4*",
            "ATV71QC40N4*",
            "ATV71QC50N4*",
            "ATV71EC63Y*E*",
            "ATV71EC80Y*E*",
            "ATV71EM10Y*E*",
            "ATV71EM12Y*E*",
            "ATV71EM15Y*E*",
            "ATV71EM18Y*E*",
            "ATV71EM20Y*E*",
            "ATV71EC50N4*E*",
            "ATV71EC63N4*E*",
            "ATV71EC71N4*E*",
            "ATV71EC90N4*E*",
            "ATV71EM11N4*E*",
            "ATV71EM13N4*E*",
        };

        #endregion

        #region Enum

        #region DriveVx1

        private static IEnumerable DriveVxx(
            List<string> localDriveAtv71_Reference, List<string> localDriveAtv71_VGP)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter(_DriveAtv71_ReferencePath, localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_VGP));

            return parameters;
        }

        /// <summary>
        /// Builds the three-parameter set used by the base versions: reference list, version list
        /// and mode list, in that order, under the common Drive_Reference, Drive_Version and
        /// Drive_IsStandardMode paths. For example, DriveV25_Standard yields DriveAtv71_Reference,
        /// {"V2.5IEXX"} and {"YES"}.
        /// </summary>
        private static IEnumerable DriveVxx(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_VGP,
            List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter(_DriveAtv71_ReferencePath, localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        /// <summary>
        /// This matches DriveVxx except that the reference list goes to the hard-coded
        /// ATB#Drive_Reference_VHP attribute. The version and mode still use the shared computed
        /// paths.
        /// </summary>
        private static IEnumerable DriveVHP(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_VGP,
            List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_VHP", localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        /// <summary>
        /// Same three-parameter layout, with the reference list written under
        /// ATB#Drive_Reference_WaterC.
        /// </summary>
        private static IEnumerable DriveWaterColled(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_VGP,
            List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_WaterC", localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        // Size5A
        private static IEnumerable DriveSize5A(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_firmwareVersion,
            List<string> localDriveAtv71_standardMode)
        {
            // The reference list goes under ATB#Drive_Reference_Size5A, while the version and mode
            // attributes are the same ones every drive variant uses.
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_Size5A", localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_firmwareVersion));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        /// <summary>
        /// Shared by every S383 version except V6.7. Only the version and mode lists change between
        /// callers, and the reference list is always under ATB#Drive_Reference_S383.
        /// </summary>
        private static IEnumerable DriveS383(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_firmwareVersion,
            List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_S383", localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_firmwareVersion));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        /// <summary>
        /// This exists separately from DriveS383 so that V6.7 is matched against its own reference
        /// attribute, ATB#Drive_Reference_S383_V67.
        /// </summary>
        private static IEnumerable DriveV67S383(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_firmwareVersion,
            List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_S383_V67", localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_firmwareVersion));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        #endregion

        #region DriveVx2

        /// <summary>
        /// Same layout as the other drive factories, with the reference list under
        /// ATB#Drive_Reference_Fusion.
        /// </summary>
        private static IEnumerable DriveFusion(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_VGP,
            List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_Fusion", localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        /// <summary>
        /// The reference list goes under ATB#Drive_Reference_RSX. The V6.1 and V6.5 factories, in
        /// both modes, call this method.
        /// </summary>
        private static IEnumerable DriveRSX(
            List<string> localDriveAtv71_Reference,
            List<string> localDriveAtv71_VGP,
            List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_RSX", localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv71_VGPPath, localDriveAtv71_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv71_StandardModePath, localDriveAtv71_standardMode));

            return parameters;
        }

        #endregion

        /// <summary>
        /// Each call builds new version and mode lists, but passes the shared static reference
        /// list, not a copy.
        /// </summary>
        private static IEnumerable DriveV11()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V11_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        /// <summary>
        /// Identical to DriveV11 except that the mode list holds "YES". This split is the only
        /// thing that separates a ".Standard" drive module from its expert twin.
        /// </summary>
        private static IEnumerable DriveV11_Standard()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V11_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV12()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V12_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV12_Standard()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V12_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV16()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V16_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV16_Standard()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V16_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV25()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V25_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV25_Standard()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V25_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV27()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V27_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV27_Standard()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V27_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV33()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V33_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV33_Standard()
        {
            return DriveVxx(DriveAtv71_Reference, new List<string> { Drive_V33_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        /// <summary>
        /// V5.7 uses the Fusion variant, so its reference list is written under the Fusion
        /// attribute instead of the common one.
        /// </summary>
        private static IEnumerable DriveV57()
        {
            return DriveFusion(DriveAtv71_Fusion_Reference, new List<string> { Drive_V57_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV57_Standard()
        {
            return DriveFusion(DriveAtv71_Fusion_Reference, new List<string> { Drive_V57_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        /// <summary>
        /// V6.1 and V6.5 both go through DriveRSX. Their modules differ only in the version string
        /// and the mode.
        /// </summary>
        private static IEnumerable DriveV61_Standard()
        {
            return DriveRSX(DriveAtv71_RSX_Reference, new List<string> { Drive_V61_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV65_Standard()
        {
            return DriveRSX(DriveAtv71_RSX_Reference, new List<string> { Drive_V65_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        /// <summary>
        /// Registered under "Atv71Dtm.Drive.V2.9IEXX.VHP". The matching standard factory is
        /// registered under "Atv71Dtm.Drive.V2.9IEXX.Standard", without the VHP suffix.
        /// </summary>
        private static IEnumerable DriveV29()
        {
            return DriveVHP(DriveAtv71_VHP_Reference, new List<string> { Drive_V29_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV29_Standard()
        {
            return DriveVHP(DriveAtv71_VHP_Reference, new List<string> { Drive_V29_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        /// <summary>
        /// Registered as "Atv71Dtm.Drive.V4.1IEXX.WC". Its standard twin is registered as
        /// "Atv71Dtm.Drive.V4.1IEXX.Standard".
        /// </summary>
        private static IEnumerable DriveV41()
        {
            return DriveWaterColled(DriveAtv71_Water_Cooled_Reference, new List<string> { Drive_V41_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV41_Standard()
        {
            return DriveWaterColled(DriveAtv71_Water_Cooled_Reference, new List<string> { Drive_V41_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        /// <summary>
        /// Registered as "Atv71Dtm.Drive.V3.6IEXX.Size5A". Its standard twin is registered as
        /// "Atv71Dtm.Drive.V3.6IEXX.Standard".
        /// </summary>
        private static IEnumerable DriveV36()
        {
            return DriveSize5A(DriveAtv71_Size5A_Reference, new List<string> { Drive_V36_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV36_Standard()
        {
            return DriveSize5A(DriveAtv71_Size5A_Reference, new List<string> { Drive_V36_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        /// <summary>
        /// The S383 expert factories from here to DriveV62 differ only in their version constant.
        /// </summary>
        private static IEnumerable DriveV13()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V13_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV17()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V17_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV19()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V19_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV24()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V24_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV28()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V28_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV34()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V34_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV59()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V59_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV62()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V62_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        /// <summary>
        /// This is the only expert S383 factory that uses DriveV67S383 and the V67 reference list.
        /// </summary>
        private static IEnumerable DriveV67()
        {
            return DriveV67S383(DriveAtv71_V67S383_Reference, new List<string> { Drive_V67_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV13_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V13_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV17_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V17_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV19_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V19_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV24_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V24_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV28_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V28_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV34_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V34_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV59_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V59_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV62_Standard()
        {
            return DriveS383(DriveAtv71_S383_Reference, new List<string> { Drive_V62_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        private static IEnumerable DriveV67_Standard()
        {
            return DriveV67S383(DriveAtv71_V67S383_Reference, new List<string> { Drive_V67_VERSION },
                new List<string> { DriveAtv71_BasicMode });
        }

        /// <summary>
        /// Registered as "Atv71Dtm.Drive.V6.1IEXX". It shares the RSX reference list with the V6.5
        /// factories.
        /// </summary>
        private static IEnumerable DriveV61()
        {
            return DriveRSX(DriveAtv71_RSX_Reference, new List<string> { Drive_V61_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }

        private static IEnumerable DriveV65()
        {
            return DriveRSX(DriveAtv71_RSX_Reference, new List<string> { Drive_V65_VERSION },
                new List<string> { DriveAtv71_ExpertMode });
        }
        #endregion

        #region Cartes d'options

        /// <summary>
        /// Card type values per module identifier. Every row is registered once for slot 1 and once
        /// for slot 2. The ".Standard" rows repeat a card type with "YES", so a card type and mode
        /// together select the module. None, BasicIO, ExtendedIO, Pump1 and Pump2 have only the
        /// expert row.
        /// </summary>
        private static readonly topologyPair[] OptionBoardsTab = new[]
        {
            new topologyPair("RsxDtm.OB.None.v1", "0"),
            new topologyPair("RsxDtm.OB.BasicIO.v1", "5"), 
            new topologyPair("RsxDtm.OB.CCLink.v1", "21"),
            new topologyPair("RsxDtm.OB.DeviceNet.v1", "18"),
            new topologyPair("RsxDtm.OB.Ethernet.v1", "16"),
            new topologyPair("RsxDtm.OB.EthernetIP.v1", "20"),
            new topologyPair("RsxDtm.OB.ExtendedIO.v1", "6"),
            new topologyPair("RsxDtm.OB.FIPIO301.v1", "1010"),
            new topologyPair("RsxDtm.OB.FIPIO311.v1", "10"),
            new topologyPair("RsxDtm.OB.InterbusS.v1", "14"),
            new topologyPair("RsxDtm.OB.ModbusPlus.v1", "12"),
            new topologyPair("RsxDtm.OB.PLC.v1", "71"),
            new topologyPair("RsxDtm.OB.ProfibusDP.v1", "15"),
            new topologyPair("RsxDtm.OB.Pump1.v1", "105"),
            new topologyPair("RsxDtm.OB.Pump2.v1", "106"),
            new topologyPair("RsxDtm.OB.UnitelWay.v1", "11"),
            new topologyPair("RsxDtm.OB.Profinet.v1", "37"),
            new topologyPair("RsxDtm.OB.EtherCAT.v1", "35"),
            new topologyPair("RsxDtm.OB.EthernetRSTP.v1", "36"),

            new topologyPair("RsxDtm.OB.CCLink.v1.Standard", "21", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.DeviceNet.v1.Standard", "18", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.Ethernet.v1.Standard", "16", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.EthernetIP.v1.Standard", "20", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.FIPIO301.v1.Standard", "1010", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.FIPIO311.v1.Standard", "10", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.InterbusS.v1.Standard", "14", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.ModbusPlus.v1.Standard", "12", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.PLC.v1.Standard", "71", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.ProfibusDP.v1.Standard", "15", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.UnitelWay.v1.Standard", "11", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.EthernetRSTP.v1.Standard", "36", STANDARD_MODE),
        
            new topologyPair("RsxDtm.OB.EtherCAT.v1.Standard", "35", STANDARD_MODE),
            new topologyPair("RsxDtm.OB.Profinet.v1.Standard", "37", STANDARD_MODE),
        };

        /// <summary>
        /// The IMC boards are keyed by type letter "S" or "G" plus mode. The letters are written to
        /// the ATVIMC_TYPE attribute, not to the card type attribute.
        /// </summary>
        private static readonly topologyPairIMC[] OptionBoardsTabATVIMC = new[]
        {
            new topologyPairIMC("RsxDtm.OB.ATV_IMC.v1", "S"),
            new topologyPairIMC("RsxDtm.OB.ATV_IMC_G.v1", "G"),
            new topologyPairIMC("RsxDtm.OB.ATV_IMC.v1.Standard", "S", STANDARD_MODE),
            new topologyPairIMC("RsxDtm.OB.ATV_IMC_G.v1.Standard", "G", STANDARD_MODE)
        };

        /// <summary>
        /// Formatted with the slot id to build the option board path segment. For example, "1"
        /// gives "RsxOB1", which then fills {1} in the option board templates.
        /// </summary>
        private const string _OptionBoardPathId = "RsxOB{0}";
        private const string _OptionBoardSlot1Id = "1";
        private const string _OptionBoardSlot2Id = "2";

        private static IEnumerable OptionBoard(string slotId, string cardTypeId)
        {
            List<string> cardType = new List<string>();
            cardType.Add(cardTypeId);

            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string optionBoardPathId
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string cardTypeParameterPath
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardCardTypeAttributePath, _Atv71DrivePathId, optionBoardPathId);

            parameters.Add(new TopologyParameter(cardTypeParameterPath, cardType));

            return parameters;
        }

        /// <summary>
        /// Builds two parameters for one slot. The card type goes under ..._CardType and the mode
        /// goes under ..._IsStandardMode. For slot "2" and the standard PLC row, this writes {"71"}
        /// to ATB#RsxOB2_CardType and {"YES"} to ATB#RsxOB2_IsStandardMode.
        /// </summary>
        private static IEnumerable OptionBoard(string slotId, string cardTypeId, string localDriveAtv71_standardMode)
        {
            List<string> cardType = new List<string>();
            cardType.Add(cardTypeId);
            List<string> isStandardMode = new List<string>();
            isStandardMode.Add(localDriveAtv71_standardMode);

            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string optionBoardPathId
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string cardTypeParameterPath
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardCardTypeAttributePath, _Atv71DrivePathId, optionBoardPathId);
            string standardModeParameterPath
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardStandardModeAttributePath, _Atv71DrivePathId, optionBoardPathId);

            parameters.Add(new TopologyParameter(cardTypeParameterPath, cardType));
            parameters.Add(new TopologyParameter(standardModeParameterPath, isStandardMode));

            return parameters;
        }

        /// <summary>
        /// Same two-parameter shape as OptionBoard, but the first value goes to the ATVIMC_TYPE
        /// attribute. For slot "1" and "G", this writes {"G"} to ATB#RsxOB1_ATVIMC_TYPE and the
        /// row's mode to ATB#RsxOB1_IsStandardMode.
        /// </summary>
        private static IEnumerable OptionBoardIMC(string slotId, string imcTypeId, string localDriveAtv71_standardMode)
        {
            List<string> cardType = new List<string>();
            cardType.Add(imcTypeId);
            List<string> isStandardMode = new List<string>();
            isStandardMode.Add(localDriveAtv71_standardMode);

            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string optionBoardPathId
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string imcTypeParameterPath
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardIMCTypeAttributePath, _Atv71DrivePathId, optionBoardPathId);
            string standardModeParameterPath
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardStandardModeAttributePath, _Atv71DrivePathId, optionBoardPathId);

            parameters.Add(new TopologyParameter(imcTypeParameterPath, cardType));
            parameters.Add(new TopologyParameter(standardModeParameterPath, isStandardMode));

            return parameters;
        }

        #endregion

        #region Cartes Encodeur

        /// <summary>
        /// Maps each encoder module identifier to the hardware type value that selects it. The rows
        /// use the two-argument topologyPair constructor, and EncoderBoard ignores the mode, so
        /// encoders carry no standard/expert split.
        /// </summary>
        private static readonly topologyPair[] EncoderBoardsTab = new[]
        {
            new topologyPair("RsxDtm.EB.None.v1", "0"),
            new topologyPair("RsxDtm.EB.OpenCollector12V.v1", "4"),
            new topologyPair("RsxDtm.EB.OpenCollector15V.v1", "3"),
            new topologyPair("RsxDtm.EB.PushPull12V.v1", "7"),
            new topologyPair("RsxDtm.EB.PushPull15V.v1", "6"),
            new topologyPair("RsxDtm.EB.PushPull24V.v1", "2"),
            new topologyPair("RsxDtm.EB.RS422_5V.v1", "1"),
            new topologyPair("RsxDtm.EB.RS422_5V_ESIM.v1", "10"),
            new topologyPair("RsxDtm.EB.RS422_15V.v1", "5"),
            new topologyPair("RsxDtm.EB.Resolver.v1", "8"),
            new topologyPair("RsxDtm.EB.Universal.v1", "9")
        };
        
        /// <summary>
        /// Used in place of a slot id, because the drive takes a single encoder board.
        /// </summary>
        private const string _EncoderBoardPathId = "RsxEB";

        /// <summary>
        /// Produces a single parameter: the one-element hardware type list under the RsxEB hardware
        /// type path. No mode parameter is added.
        /// </summary>
        private static IEnumerable EncoderBoard(string hardwareTypeId)
        {
            List<string> cardType = new List<string>();
            cardType.Add(hardwareTypeId);

            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string hardwareTypeParameterPath
                = string.Format(CultureInfo.InvariantCulture, _EncoderBoardHardwareTypeAttributePath, _Atv71DrivePathId, _EncoderBoardPathId);

            parameters.Add(new TopologyParameter(hardwareTypeParameterPath, cardType));

            return parameters;
        }

        #endregion

        #region Drive

        /// <summary>
        /// This is the {0} value used in every drive, option board and encoder path template.
        /// </summary>
        private const string _Atv71DrivePathId = "Drive";

        #endregion

        /// <summary>
        /// The base constructor receives the owning brick. This class adds no state of its own
        /// beyond the static tables.
        /// </summary>
        public ATV71GetDevicesModulesToLoad(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        { }

        /// <summary>
        /// Fills the inherited module list in a fixed order: drives, regular option boards for slot
        /// 1 then slot 2, IMC boards for slot 1 then slot 2, and finally encoders. It then applies
        /// the default drive mode.
        /// </summary>
        protected override void RegisterTopologyData()
        {
            RegisterDriveTopologyData();
            // Both slots receive the full OptionBoardsTab, so each identifier is added twice, each
            // time with its own slot-specific paths.
            RegisterOptionBoardTopologyData(_OptionBoardSlot1Id);
            RegisterOptionBoardTopologyData(_OptionBoardSlot2Id);
            // The IMC rows are added after the regular rows, but for each slot they share the same
            // module-to-load attribute.
            RegisterOptionBoardATVIMCTopologyData(_OptionBoardSlot1Id);
            RegisterOptionBoardATVIMCTopologyData(_OptionBoardSlot2Id);
            RegisterEncoderBoardTopologyData();

            // The default mode is applied right after registration, and the boolean result is
            // discarded here.
            BeforeExecute();
        }

        /// <summary>
        /// Sets the drive's IsStandardMode attribute from the applicative SwitchMode state before
        /// running the base step. The value "EXPERT_ONLY" gives "NO", and any other switch mode
        /// value gives "YES".
        /// </summary>
        public override bool BeforeExecute()
        {
            // Without a system device neither attribute can be looked up, so only the base step
            // runs.
            if (systemDevice != null)
            {
                // SwitchMode is read through ExtraDataParametersManager, while the mode attribute
                // comes from the regular ParametersManager of the same brick.
                IAttribute attributeSM = ((DeviceBrick)systemDevice).ExtraDataParametersManager.GetAttribute
                    ("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SwitchMode");
                IAttribute objectDriveAtv71_standardMode = ((DeviceBrick)systemDevice).ParametersManager.GetAttribute
                    ("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode");
                // The mode is changed only when both attributes exist and the current value reads
                // as String.Empty. A value that is already set is never overwritten, so repeated
                // calls leave it unchanged.
                if (attributeSM != null && objectDriveAtv71_standardMode != null &&
                    objectDriveAtv71_standardMode.AsString() == String.Empty)
                {
                    if (attributeSM.AsString() == "EXPERT_ONLY")
                    {
                        // ChangeFrom receives this object along with the new value, which is
                        // either EXPERT_MODE or STANDARD_MODE.
                        objectDriveAtv71_standardMode.ChangeFrom(this, EXPERT_MODE);
                    }
                    else
                    {
                        objectDriveAtv71_standardMode.ChangeFrom(this, STANDARD_MODE);
                    }
                }
            }
            // Whatever the base step returns is passed back, whether or not the mode was changed.
            return base.BeforeExecute();
        }

        private void RegisterDriveTopologyData()
        {
            // Computed once, outside the loop, because every drive module uses the same
            // module-to-load attribute.
            string deviceModuleToLoadAttributePath
                = string.Format(CultureInfo.InvariantCulture, _DriveModuleToLoadAttributePath, _Atv71DrivePathId);

            // Each entry's factory is invoked here, so the drive parameter lists are built once
            // per registration call, in table order.
            foreach (drivePair t in driveTab)
            {
                // The module's identifier, the shared module-to-load path and the factory's
                // parameters are combined into one entry.
                topologyModulesList.Add(
                    new TopologyModule(
                        t.topologyId,
                        deviceModuleToLoadAttributePath,
                        new TopologyConfiguration(t.driveConfigurationMethod())
                    )
                );
            }
        }

        /// <summary>
        /// Registers every regular option board identifier for one slot. The slot id drives both
        /// the module-to-load path and the identification paths.
        /// </summary>
        private void RegisterOptionBoardTopologyData(string slotId)
        {
            string optionBoardPathId
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string deviceModuleToLoadAttributePath
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardModuleToLoadAttributePath, _Atv71DrivePathId, optionBoardPathId);
            TopologyConfiguration topologyConfiguration;

            // A fresh configuration is built for each row. Rows that share a card type still get
            // separate parameter lists, because their modes differ.
            foreach (topologyPair t in OptionBoardsTab)
            {
                // The three-argument OptionBoard is used for every row. Rows without an explicit
                // mode therefore still write "NO" to the slot's IsStandardMode attribute.
                topologyConfiguration = new TopologyConfiguration(OptionBoard(slotId, t.cardType, t.standardMode));

                topologyModulesList.Add(
                    new TopologyModule(
                        t.topologyId,
                        deviceModuleToLoadAttributePath,
                        topologyConfiguration
                    )
                );
            }
        }
        /// <summary>
        /// This follows the same pattern as the regular option board registration, but uses the IMC
        /// table and the ATVIMC_TYPE attribute.
        /// </summary>
        private void RegisterOptionBoardATVIMCTopologyData(string slotId)
        {
            string optionBoardPathId
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string deviceModuleToLoadAttributePath
                = string.Format(CultureInfo.InvariantCulture, _OptionBoardModuleToLoadAttributePath, _Atv71DrivePathId, optionBoardPathId);
            TopologyConfiguration topologyConfiguration;

            // There are four rows: types "S" and "G", each in expert and standard mode, added for
            // the given slot.
            foreach (topologyPairIMC t in OptionBoardsTabATVIMC)
            {
                topologyConfiguration = new TopologyConfiguration(OptionBoardIMC(slotId, t.imcType, t.standardMode));

                topologyModulesList.Add(
                    new TopologyModule(
                        t.topologyId,
                        deviceModuleToLoadAttributePath,
                        topologyConfiguration
                    )
                );
            }
        }

        /// <summary>
        /// Registers each encoder identifier against the single RsxEB module-to-load attribute.
        /// </summary>
        private void RegisterEncoderBoardTopologyData()
        {
            string deviceModuleToLoadAttributePath
                = string.Format(CultureInfo.InvariantCulture, _EncoderBoardModuleToLoadAttributePath, _Atv71DrivePathId, _EncoderBoardPathId);
            TopologyConfiguration topologyConfiguration;

            // Only t.cardType is used, as the hardware type. The row's standardMode default is not
            // passed on.
            foreach (topologyPair t in EncoderBoardsTab)
            {
                topologyConfiguration = new TopologyConfiguration(EncoderBoard(t.cardType));

                topologyModulesList.Add(
                    new TopologyModule(
                        t.topologyId,
                        deviceModuleToLoadAttributePath,
                        topologyConfiguration
                    )
                );
            }
        }

        #region DriveReference / DriveVGP / DriveStandardMode

        /// <summary>
        /// Recomputed on every access from a constant template and a constant id, so it always
        /// yields the same Drive_Reference path.
        /// </summary>
        private static string _DriveAtv71_ReferencePath
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, _TemporaryReferenceAttributePath, _Atv71DrivePathId);
            }
        }

        /// <summary>
        /// Produces the Drive_Version attribute path. Every drive factory writes its version list
        /// here, whatever its reference attribute.
        /// </summary>
        private static string _DriveAtv71_VGPPath
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, _TemporaryVGPAttributePath, _Atv71DrivePathId);
            }
        }

        /// <summary>
        /// Produces the Drive_IsStandardMode path used by all drive factories. This is a different
        /// path from the CFG#System_Temp path that BeforeExecute updates.
        /// </summary>
        private static string _DriveAtv71_StandardModePath
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, _TemporaryStandarModeAttributePath, _Atv71DrivePathId);
            }
        }

        #endregion
    }
}
