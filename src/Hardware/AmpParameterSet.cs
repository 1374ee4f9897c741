/*
 * Holds an amplifier's firmware parameters as a flat list of entries, each addressed by group
 * Index and SubIndex and carrying a name, value and unit. The list is either built from default
 * tables for firmware major 2 or 3, or taken over from a supplied list and checked against that
 * list's own firmware version entry (0.1). MarkChanged compares the set with another set by
 * address and sets each entry's FlagChanged. MarkConstants then clears that flag again on the
 * first three global entries. FwParameterV2 can be read from and written to XML attributes, and
 * FwParameterV2RefSpeed reports a stored -1 as -2 while still serializing the stored value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Hardware;

namespace Hardware
{
    namespace AmpParameter
    {
        public class AmpParameterSet
        {

            /// <summary>
            /// With no list, builds the default table for the requested firmware. With a list,
            /// adopts its entries and rejects it if its major version differs. A requested version
            /// of (0,0,0) accepts any list. The entries are the caller's objects, not copies,
            /// because InsertRange copies references of a class type.
            /// </summary>
            public AmpParameterSet((uint major, uint minor, uint build) for_fwVersion, List<FwParameterV2> initParameters)
            {

                if (initParameters == null)
                {
                    InitParamList(for_fwVersion);

                    // Returning here skips the version check, which the defaults would fail. Their
                    // "Firmware version" value is 0, so ParseVersion(0) gives (0,0,0), and major 0
                    // would not equal a requested major of 2 or 3.
                    return;
                }

                SetObjLibrary(initParameters);

                (uint major, uint minor, uint build) ver = getFWVersionFromParams();
                // Only the major number is compared. A requested (3,1,0) accepts a list holding
                // 0x030205, read as (3,2,5), but rejects one holding 0x020000. A list with no
                // version entry reads as (0,0,0), so it fails for any nonzero requested major.
                if (ver.major != for_fwVersion.major
                    && for_fwVersion != (0, 0, 0) 
                    )
                {
                    throw new Exception($"Can not create parameter set for firmware v{for_fwVersion.major}.{for_fwVersion.minor}.{for_fwVersion.build} "
                        + $"form parameter set for v{ver.major}.{ver.minor}.{ver.build}. "
                        + "Major version does not match.");
                }

            }
            #region access parameter objects

            /// <summary>
            /// Scans objLibrary in list order and stops at the first entry that is either named
            /// "Firmware version" or sits at 0.1. The first match wins even if a later entry
            /// matches the other way. Returns (0,0,0) when nothing matches.
            /// </summary>
            public (uint major, uint minor, uint build) getFWVersionFromParams()
            {
                (uint major, uint minor, uint build) fw = (0, 0, 0);
                foreach (var p in objLibrary)
                {
                    if (p.Name == "Firmware version"
                            || (p.Index == 0 && p.SubIndex == 1))
                    {
                        // Value is a long, and only its low bytes matter after the cast. For
                        // example, 0x020104 parses to (2,1,4).
                        fw = FwParameterV2.ParseVersion((uint)p.Value);
                        break;
                    }

                }
                return fw;
            }


            public string version;

            public int comTimeOut;
            public int maxCurrent;
            public int maxLag;
            public int encErrorDetection;

            public float posP;
            public float posI;
            public float posD;
            public float posAWU;


            public bool encoder;
            public bool swapEncDir;
            public bool endSwitchRising;
            public bool stopOnEndSwitch;
            public bool useIndexAsRef;
            public bool useIniAndIndexAsRef;
            public bool refStraight;
            public bool refSinus;
            public bool refHalf;
            public int sinusRefTics;
            public int sinusRefMaxCycles;
            public int offset;
            public int refSpeed;
            public int refSpeedSlow;
            public bool refFromBothSides;

            public int sgThreshold;
            public int csLoad;
            public int csStart;
            public int csIdle;
            public int csRef;
            public int startArea;

            // Tab Info
            public int minSupplyVoltage;
            public int maxTemp;
            public int microstepping;


            // generic parameters

            public readonly List<FwParameterV2> objLibrary = new List<FwParameterV2>();


            #endregion
            #region init
            // erstellt einen neuen ParameterSatz mit deffault werten
            private int InitParamList((uint major, uint minor, uint build) fwVersion)
            {
                // Clearing first means the defaults replace whatever the list held rather than
                // being appended to it.
                objLibrary.Clear();
                

                // ---------------------------------------------------------
                // Firmware V2
                // ---------------------------------------------------------
                if (fwVersion.major == 2u)
                {
                    // offset becomes each entry's Index (the group) and subindex counts up from 0
                    // through the post-increments. The global group is therefore 0.0 Serialno.
                    // through 0.4 max. Boardtemp, which puts "Firmware version" at 0.1, the
                    // address that getFWVersionFromParams and MarkConstants rely on.
                    uint offset = 0x00;
                    uint subindex = 0;

                    // global
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Serialno.", value: 1));
                    // The default version value 0 reads as (0,0,0) until a real value is loaded.
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Firmware version", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Hardwareno.", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "min. supply Voltage", value: 20000, unit: "mV"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. Boardtemp", value: 70000, unit: "m°C"));

                    // motor
                    offset = 0x01;
                    // Each group restarts its subindex at 0. In V2 the motor group runs from 1.0
                    // Encoder Tics to 1.16 ThirdHarmonicActive, 17 entries.
                    subindex = 0;
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Encoder Tics", value: 7424, unit: "1/Rev"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "no. of pole pairs", value: 11));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Winding resistance", value: 50, unit: "mOhm"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Winding inductance", value: 30, unit: "mH"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "maxRPM", value: 1200, unit: "RPM"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. Motortemp.", value: 0, unit: "m°C"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. current", value: 8000, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "StartUpMethod", value: 1));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Rotor offset", value: 0, unit: "Tics"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Encoder inverted", value: 0, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Motor inverted", value: 0, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoopCurrent", value: 2000, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoopCurrent Standstill", value: 50, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoopCurrent Calibration", value: 5000, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CalibrationTime", value: 50, unit: "ms"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "RotorCalibrated", value: 0, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "ThirdHarmonicActive", value: 1, unit: "bool"));

                    // controller
                    offset = 0x02;
                    subindex = 0;
                    // In both tables the controller group has 14 entries, 2.0 Controltype to 2.13
                    // Gear ratio.
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Controltype", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Referencing type", value: 4));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Referencing Offset", value: 0, unit: "Tics"));

                    // The two referencing speeds, 2.3 and 2.4, use the subclass, so a value of -1
                    // stored there is read back as -2.
                    objLibrary.Add(new FwParameterV2RefSpeed(offset, subindex++, "Referencing speed", value: 30, unit: "RPM"));
                    objLibrary.Add(new FwParameterV2RefSpeed(offset, subindex++, "Referencing speed slow", value: 10, unit: "RPM"));

                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Referencing switch type", value: 1));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. positionlag", value: 10000, unit: "Tics"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Enable Brake", value: 2, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Brake PWM high", value: 75, unit: "%"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Brake PWM low", value: 75, unit: "%"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "IPO Position", value: 20000, unit: "Tics"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "IPO Velocity", value: 200, unit: "Tics/10ms"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Axis inverted", value: 1, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Gear ratio", value: 1));


                    // position
                    offset = 0x03;
                    // Position, velocity, dq and open-loop entries all share Index 3, because
                    // subindex is not reset between those sections. In V2, position is 3.0–3.6,
                    // velocity 3.7–3.13, dq 3.14–3.19 and open loop 3.20–3.25.
                    subindex = 0;
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position P", value: 60));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position I", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position D", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position AntiWindUp", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position min", value: -800));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position max", value: 800));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position sensor", value: 0));

                    // velocity
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity P", value: 350));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity I", value: 20));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity D", value: 30));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity AntiWindUp", value: 409600));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity min", value: -2048));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity max", value: 2048));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity sensor", value: 0));

                    // dq current control
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ P", value: 20));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ I", value: 2));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ D", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ AntiWindUp", value: 102400));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ min", value: -1024));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ max", value: 1024));

                    // current controller für open loop
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current P", value: 20));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current I", value: 2));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current D", value: 2));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current AntiWindUp", value: 40000));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current min", value: 10));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current max", value: 1024));


                    // communication
                    offset = 0x04;
                    // Communication is group 4, with subindices 0 to 3.
                    subindex = 0;
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CAN max. missed coms", value: 1000));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CAN ID Source", value: 1));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CAN ID", value: 32));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "SPI Active", value: 1));
                }
                else if(fwVersion.major == 3u)
                {
                    // ---------------------------------------------------------
                    // Firmware V3
                    // ---------------------------------------------------------
                    //
                    //  Difference with respect to V2 is the number of parameters inside a group.
                    //  * ampinfo (0x00) is unchanged.
                    //  * The Motor Group  (0x01)  is missing:
                    //      * "Winding resistance" and
                    //      * "Winding inductance".
                    //  * OpenLoopCurrent controller parameters remain unchanged.

                    uint offset = 0x00;
                    // V3 numbering follows V2's subindex positions. Where a V2 parameter is
                    // absent, subindex is advanced without adding an entry, so later entries keep
                    // their V2 addresses and the list has gaps.
                    uint subindex = 0;
                    // #################### global ##########################
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Serialno.", value: 1));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Firmware version", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Hardwareno.", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "min. supply Voltage", value: 20000, unit: "mV"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. Boardtemp", value: 70000, unit: "m°C"));

                    // #################### motor ##########################
                    offset = 0x01;
                    subindex = 0;
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Encoder Tics", value: 7424, unit: "1/Rev"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "no. of pole pairs", value: 11));

                    // removed with version 3
                    subindex++;
                    subindex++;

                    objLibrary.Add(new FwParameterV2(offset, subindex++, "maxRPM", value: 1200, unit: "RPM"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. Motortemp.", value: 0, unit: "m°C"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. current", value: 8000, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "StartUpMethod", value: 1));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Rotor offset", value: 0, unit: "Tics"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Encoder inverted", value: 0, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Motor inverted", value: 0, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoopCurrent", value: 2000, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoopCurrent Standstill", value: 50, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoopCurrent Calibration", value: 5000, unit: "mA"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CalibrationTime", value: 50, unit: "ms"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "RotorCalibrated", value: 0, unit: "bool"));

                    // #################### controller ##########################
                    offset = 0x02;
                    subindex = 0;
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Controltype", value: 0));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Referencing type", value: 4));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Referencing Offset", value: 0, unit: "Tics"));

                    objLibrary.Add(new FwParameterV2RefSpeed(offset, subindex++, "Referencing speed", value: 30, unit: "RPM"));
                    objLibrary.Add(new FwParameterV2RefSpeed(offset, subindex++, "Referencing speed slow", value: 10, unit: "RPM"));

                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Referencing switch type", value: 1));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "max. positionlag", value: 10000, unit: "Tics"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Enable Brake", value: 2, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Brake PWM high", value: 75, unit: "%"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Brake PWM low", value: 75, unit: "%"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "IPO Position", value: 20000, unit: "Tics"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "IPO Velocity", value: 200, unit: "Tics/10ms"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Axis inverted", value: 1, unit: "bool"));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Gear ratio", value: 1));

                    // #################### position ##########################
                    offset = 0x03;
                    subindex = 0;
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position P", value: 60));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position I", value: 0));

                    // removed with version 3
                    subindex++;

                    // "Position P scale" lands on 3.3, the address of V2's Position AntiWindUp.
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position P scale", value: 8));

                    // Position min and max keep 3.4 and 3.5. The following skip leaves 3.6, V2's
                    // Position sensor, empty, so Velocity P still starts at 3.7.
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position min", value: -800));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Position max", value: 800));
                    // removed with version 3
                    subindex++;

                    // #################### velocity ##########################
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity P", value: 350));
                    // The skip below leaves 3.9 empty. Velocity P scale therefore lands on 3.10,
                    // V2's Velocity AntiWindUp slot, with the same default of 409600, and min, max
                    // and sensor keep 3.11 to 3.13.
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity I", value: 20));

                    // removed with version 3
                    subindex++;
                    //
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity P scale", value: 409600));
                    //
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity min", value: -2048));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity max", value: 2048));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "Velocity sensor", value: 0));

                    // #################### dq current control ##########################
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ P", value: 20));

                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ I", value: 40));

                    // removed with version 3
                    subindex++;

                    // new with version 3
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ back calc", value: 80));

                    // DQ min and max keep 3.18 and 3.19, so the open-loop entries below keep 3.20
                    // to 3.25 as in V2.
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ min", value: -1024));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "DQ max", value: 1024));

                    // current controller für open loop
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current P", value: 20));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current I", value: 2));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current D", value: 2));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current AntiWindUp", value: 40000));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current min", value: 10));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "OpenLoop current max", value: 1024));

                    // #################### communication ##########################
                    offset = 0x04;
                    // The communication group is identical to V2, 4.0 to 4.3.
                    subindex = 0;
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CAN max. missed coms", value: 1000));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CAN ID Source", value: 1));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "CAN ID", value: 32));
                    objLibrary.Add(new FwParameterV2(offset, subindex++, "SPI Active", value: 1));
                }
                else
                {
                    // Every other major version throws, including 0. Constructing with a null list
                    // and (0,0,0) therefore fails here.
                    throw new Exception("fw Version not supported with this version of the software!");
                }


                // Returns the number of entries built: 66 for V2 (5+17+14+26+4) and 59 for V3
                // (5+14+14+22+4). The constructor ignores the result.
                return objLibrary.Count;
            }
            /// <summary>
            /// Utility function to get fw version for current parameter set
            /// </summary>
            /// <returns>the version found in the given parameter list, (0, 0, 0) if none</returns>
            public static (uint major, uint minor, uint build) GetVersionFromParmList(List<FwParameterV2> paramlist)
            {
                // This is the static form of getFWVersionFromParams for any list, with the same
                // first-match rule. paramlist must not be null, because foreach over null throws
                // NullReferenceException.
                foreach (var p in paramlist)
                {
                    if (p.Name == "Firmware version"
                            || (p.Index == 0 && p.SubIndex == 1))
                    {
                        return FwParameterV2.ParseVersion((uint)p.Value);
                    }
                }

                return (0, 0, 0);
            }

            /// <summary>
            /// objLibrary is readonly, so its contents are replaced rather than the list itself.
            /// Passing null leaves the set empty, and the entries added are the same objects as in
            /// lib.
            /// </summary>
            public void SetObjLibrary(List<FwParameterV2> lib)
            {
                objLibrary.Clear();
                if (lib != null)
                {
                    objLibrary.InsertRange(0, lib);
                }
            }
            #endregion

            #region helper functions

            /// <summary>
            /// Among entries currently flagged as changed, clears the flag on those at 0.0, 0.1 and
            /// 0.2 (Serialno., Firmware version and Hardwareno. in the default tables). Returns how
            /// many were cleared. For example, if MarkChanged flagged 0.0 and 1.6, this clears 0.0,
            /// returns 1, and leaves 1.6 flagged.
            /// </summary>
            public int MarkConstants()
            {
                int nd_cnt = 0;
                for (int p = 0; p < objLibrary.Count; ++p)
                {
                    if (objLibrary[p].FlagChanged)
                    {
                        if (objLibrary[p].Index == 0 && objLibrary[p].SubIndex >= 0 && objLibrary[p].SubIndex < 3)
                        {
                            objLibrary[p].FlagChanged = false;
                            ++nd_cnt;
                        }
                    }
                }
                return nd_cnt;
            }

            /// <summary>
            /// Overwrites FlagChanged on every entry of this set by comparing it with the entry at
            /// the same Index/SubIndex in other. Returns how many ended up flagged. Entries that
            /// exist only in other are not counted, and other must not be null.
            /// </summary>
            public int MarkChanged(AmpParameterSet other)
            {
                int changeCnt = 0;
                // find changes
                for (int p = 0; p < objLibrary.Count; ++p)
                {
                    int otherIndex = -1;
                    // schneller zugriff schauen ob indizes übereinstimmen
                    if (other.objLibrary.Count > p
                        && objLibrary[p].Index == other.objLibrary[p].Index
                        && objLibrary[p].SubIndex == other.objLibrary[p].SubIndex)
                    {
                        otherIndex = p;
                    }
                    // normales suchen anhand index / subindex
                    else
                    {
                        // Linear scan that takes the first address match in other. A later
                        // duplicate address in other is never compared.
                        for (int q = 0; q < other.objLibrary.Count; ++q)
                        {
                            if (objLibrary[p].Index == other.objLibrary[q].Index
                                && objLibrary[p].SubIndex == other.objLibrary[q].SubIndex)
                            {
                                otherIndex = q;
                                break;
                            }
                        }
                    }

                    // prüfung anhand index / subindex durchführen
                    if (otherIndex != -1)
                    {
                        // The comparison goes through the virtual Value. A reference speed whose
                        // stored value is -1 reads as -2, so it counts as unchanged against a -2
                        // in other and logs a warning.
                        objLibrary[p].FlagChanged = (objLibrary[p].Value != other.objLibrary[otherIndex].Value);
                        if (objLibrary[p].FlagChanged)
                        {
                            changeCnt++;
                        }
                    }
                    // keine identifikation möglich
                    else
                    {
                        // An entry with no counterpart in other is always treated as changed.
                        objLibrary[p].FlagChanged = true;
                        changeCnt++;
                    }
                }

                // return changes found
                return changeCnt;
            }
            #endregion
        }

        #region generic parameters


        /// <summary>
        /// A single parameter, addressed by Index (group) and SubIndex. FlagChanged is set by the
        /// AmpParameterSet compare methods and by XML loading. FlagMissing is written back to XML
        /// only when it is true.
        /// </summary>
        public class FwParameterV2
        {
            public uint Index { get; set; } = 0;
            public uint SubIndex { get; set; } = 0;
            public string Name { get; set; }
            /// <summary>
            /// Value is virtual so that FwParameterV2RefSpeed can change what readers see without
            /// changing what is stored.
            /// </summary>
            public virtual long Value { get; set; } = 0;
            public string Unit { get; set; }
            public bool FlagChanged { get; set; } = false;
            public bool FlagMissing { get; set; } = false;
            public bool FlagOptional { get; set; } = false;


            public FwParameterV2() { }

            /// <summary>
            /// FlagChanged and FlagMissing start false here, and an omitted unit becomes an empty
            /// string.
            /// </summary>
            public FwParameterV2(uint index, uint subIndex, string name, long value, string unit = "", bool isOptional = false)
            {
                Index = index;
                SubIndex = subIndex;
                Name = name;
                Value = value;
                Unit = unit;
                FlagOptional = isOptional;
            }

            /// <summary>
            /// The copy carries over FlagChanged but not FlagMissing or FlagOptional, which stay
            /// false. Copying a FwParameterV2RefSpeed gives a plain FwParameterV2 whose Value is
            /// the mapped one, so a stored -1 becomes -2.
            /// </summary>
            public FwParameterV2(FwParameterV2 fwp)
            {
                Index = fwp.Index;
                SubIndex = fwp.SubIndex;
                Name = fwp.Name;
                Value = fwp.Value;
                Unit = fwp.Unit;
                FlagChanged = fwp.FlagChanged;
            }

            /// <summary>
            /// Reads the attributes of the element the reader is positioned on. If Index, SubIndex
            /// or Value is absent, GetAttribute returns null and the Parse call throws, and the
            /// same happens on non-numeric text. An absent Unit stays null.
            /// </summary>
            public FwParameterV2(System.Xml.XmlTextReader reader)
            {
                // Index and SubIndex are parsed as decimal, which matches what ToStringXML writes,
                // so a written entry reads back to the same address.
                Index    = uint.Parse(reader.GetAttribute("Index"));
                SubIndex = uint.Parse(reader.GetAttribute("SubIndex"));
                Name     = reader.GetAttribute("Name");
                Value    = long.Parse(reader.GetAttribute("Value"));
                Unit     = reader.GetAttribute("Unit");

                // Entries loaded from XML start out flagged as changed until a comparison resets
                // the flag.
                FlagChanged = true;

                // read optional XML Attribute Missing
                string missing = reader.GetAttribute("Missing");
                bool missingBool;
                // bool.TryParse ignores case, so "True" and "true" both set the flag. An absent or
                // unparseable Missing attribute leaves it false.
                if (missing != null)
                {
                    if (bool.TryParse(missing, out missingBool))
                    {
                        FlagMissing = missingBool;
                    }
                    else
                    {
                        FlagMissing = false;
                    }
                }
                else
                {
                    FlagMissing = false;
                }

            }

            /// <summary>
            /// Unpacks three bytes: bits 16–23 are major, 8–15 minor and 0–7 build, and higher bits
            /// are ignored. For example, 0x00030107 gives (3,1,7).
            /// </summary>
            public static (uint major, uint minor, uint build) ParseVersion(uint fwVersionUint)
            {
                uint major = (fwVersionUint >> 16) & 0xff;
                uint minor = (fwVersionUint >> 8) & 0xff;
                uint build = (fwVersionUint >> 0) & 0xff;

                return (major, minor, build);
            }

            /// <summary>
            /// Produces "Index.SubIndex Name = Value Unit FlagChanged " with a trailing space. For
            /// example, "1.4 maxRPM = 1200 RPM False ".
            /// </summary>
            public override string ToString()
            {
                string ret = "";
                ret += Index.ToString();
                ret += ".";
                ret += SubIndex.ToString();
                ret += " ";
                ret += Name;
                ret += " = ";
                ret += Value.ToString();
                ret += " ";
                ret += Unit;
                ret += " ";
                ret += FlagChanged.ToString();
                ret += " ";
                return ret;
            }

            /// <summary>
            /// Writes one self-closing FWParameter element with the attributes that the XML
            /// constructor reads. Each attribute is left-aligned in a fixed-width column so that a
            /// file of entries lines up.
            /// </summary>
            public virtual string ToStringXML()
            {
                string s_index = "Index=\"" + Index.ToString() + "\"";
                string s_subindex = "SubIndex=\"" + SubIndex.ToString() + "\"";
                string s_name = "Name=\"" + Name + "\"";
                string s_value = "Value=\"" + Value.ToString() + "\"";
                string s_unit = "Unit=\"" + Unit + "\"";
                string s_missing = "";
                // Missing is written only when true, which matches the reader's default of false
                // when the attribute is absent.
                if (FlagMissing) { s_missing = "Missing=\"True\""; }

                // The negative widths pad on the right, for example Index="1" padded to 10
                // characters. Longer attribute text is not truncated, so the columns only shift.
                return String.Format("<FWParameter {0,-10} {1,-16} {2,-48} {3,-20} {4,-15}{5} />",
                    s_index, s_subindex, s_name, s_value, s_unit, s_missing);

            }
        }

        /// <summary>
        /// Reference-speed parameter. The raw value is kept in ActualValue. Reading Value maps -1
        /// to -2 and logs a warning on every such read, while both string forms emit the raw value.
        /// </summary>
        class FwParameterV2RefSpeed : FwParameterV2
        {
            private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            /// <summary>
            /// C# runs this initializer before the base constructor, so the value that the base
            /// constructor assigns through the overridden setter is kept rather than reset to 0.
            /// </summary>
            public long ActualValue { get; set; } = 0;

            /// <summary>
            /// controller workaround: value (-2)= 'disable'
            /// </summary>
            public override long Value {
                get 
                {
                    // Only -1 is remapped. -2 and every other value pass through unchanged.
                    if (ActualValue == -1)
                    {
                        log.WarnFormat("FwParameterV2: Parameter '{0}' is set to -1, this can cause issues. Forcing value -2!", this.Name);
                        return -2;
                    }
                    return ActualValue;
                }
                set
                {
                    ActualValue = value;
                }
            }

            /// <summary>
            /// Has no isOptional parameter, so FlagOptional is always false for these entries.
            /// </summary>
            public FwParameterV2RefSpeed(uint index, uint subIndex, string name, long value, string unit="") 
                : base(index, subIndex, name, value, unit)
            {
            }

            /// <summary>
            /// calls the non-modified version
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // A temporary plain entry is built from ActualValue, so the text shows a stored -1
                // as -1 and logs nothing. FlagChanged is not copied, so the flag at the end of
                // this text is always False.
                FwParameterV2 param = new FwParameterV2(Index, SubIndex, Name, ActualValue, Unit);
                return param.ToString();
            }

            /// <summary>
            /// calls the non-modified version
            /// </summary>
            /// <returns></returns>
            public override string ToStringXML()
            {
                // FlagMissing is copied so the Missing attribute is preserved, while Value is
                // written as the raw ActualValue. A stored -1 is therefore saved as -1 and
                // reloaded as -1.
                FwParameterV2 param = new FwParameterV2(Index, SubIndex, Name, ActualValue, Unit) { FlagMissing = FlagMissing };
                return param.ToStringXML();
            }
        }
        #endregion
    }
}
