/*
 * Holds one process-wide burst-mode control state: a control type plus separate position,
 * velocity, torque and PWM set points. One ReaderWriterLockSlim guards every field, so many
 * readers can run at once while each write is exclusive. Each property reads or writes one field
 * under that lock. GetState reads the type and its matching set point together. Changing the type
 * and a set point takes two separate writes, so a reader in between can see the new type with the
 * old set point.
 */
using System.Threading;

namespace ModuleControl.PkgBurstMode
{
    internal sealed class BurstModeSharedData
    {
        internal BurstModeControlType ControlType
        {
            get
            {
                m_Lock.EnterReadLock();
                try { return m_ControlType; }
                finally { m_Lock.ExitReadLock(); }
            }
            set
            {
                m_Lock.EnterWriteLock();
                try { m_ControlType = value; }
                finally { m_Lock.ExitWriteLock(); }
            }
        }
        /// <summary>
        /// Takes the read lock once for both outputs, so a writer cannot change the type between
        /// choosing it and reading its set point; two property reads would take the lock twice and
        /// leave that gap. Example: ControlType Torque and TorqueSetPoint 1.5 give (Torque, 1.5).
        /// </summary>
        internal void GetState(out BurstModeControlType controlType, out double setPoint)
        {
            m_Lock.EnterReadLock();
            try
            {
                controlType = m_ControlType;
                switch (m_ControlType)
                {
                    case BurstModeControlType.PWM: setPoint = m_PWMSetPoint; break;
                    case BurstModeControlType.Torque: setPoint = m_TorqueSetPoint; break;
                    case BurstModeControlType.Position: setPoint = m_PositionSetPoint; break;
                    case BurstModeControlType.Velocity: setPoint = m_VelocitySetPoint; break;
                    // Disabled, or any integer outside the enum, yields set point 0 and reports
                    // Disabled, so callers only get a defined control type back.
                    default: setPoint = 0; controlType = BurstModeControlType.Disabled; break;
                }
            }
            finally { m_Lock.ExitReadLock(); }
        }
        internal double PositionSetPoint
        {
            get
            {
                m_Lock.EnterReadLock();
                try { return m_PositionSetPoint; }
                finally { m_Lock.ExitReadLock(); }
            }
            set
            {
                m_Lock.EnterWriteLock();
                try { m_PositionSetPoint = value; }
                finally { m_Lock.ExitWriteLock(); }
            }
        }
        internal double VelocitySetPoint
        {
            get
            {
                m_Lock.EnterReadLock();
                try { return m_VelocitySetPoint; }
                finally { m_Lock.ExitReadLock(); }
            }
            set
            {
                m_Lock.EnterWriteLock();
                try { m_VelocitySetPoint = value; }
                finally { m_Lock.ExitWriteLock(); }
            }
        }
        internal double TorqueSetPoint
        {
            get
            {
                m_Lock.EnterReadLock();
                try { return m_TorqueSetPoint; }
                finally { m_Lock.ExitReadLock(); }
            }
            set
            {
                m_Lock.EnterWriteLock();
                try { m_TorqueSetPoint = value; }
                finally { m_Lock.ExitWriteLock(); }
            }
        }
        internal double PWMSetPoint
        {
            get
            {
                m_Lock.EnterReadLock();
                try { return m_PWMSetPoint; }
                finally { m_Lock.ExitReadLock(); }
            }
            set
            {
                m_Lock.EnterWriteLock();
                try { m_PWMSetPoint = value; }
                finally { m_Lock.ExitWriteLock(); }
            }
        }
        /// <summary>
        /// Built with the default no-recursion policy, so code holding this lock must not re-enter
        /// it, for example by calling another property of this class.
        /// </summary>
        private ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim();
        private double m_PositionSetPoint;
        private double m_VelocitySetPoint;
        private double m_TorqueSetPoint;
        private double m_PWMSetPoint;
        private BurstModeControlType m_ControlType;

        /// <summary>
        /// The private constructor makes Singleton the only instance, created once by the static
        /// readonly initializer.
        /// </summary>
        private BurstModeSharedData() { }
        private static readonly BurstModeSharedData m_TheSingleton = new BurstModeSharedData();
        internal static BurstModeSharedData Singleton
        {
            get { return m_TheSingleton; }
        }
    }
}
