/*
 * Wraps a raw 32-bit connector pane settings word and exposes five of its single-bit flags as
 * boolean properties. Each property reads by masking and writes by setting or clearing only its
 * own bit. Equality and hashing use the whole raw word, so bits not covered by any mask still make
 * two values differ.
 */
using System;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Defines the settings (also known as attributes) associated with a connector pane.
    /// </summary>
    [Serializable]
    public struct ConnectorPaneSettings: IEquatable<ConnectorPaneSettings>
    {
        /// <summary>
        /// Holds every bit of the raw word, including bits no property touches; the setters change
        /// only their own bit, so those other bits pass through unchanged.
        /// </summary>
        private uint _value;

        /// <summary>
        /// Each mask is a single distinct bit, so the five flags are independent of one another.
        /// </summary>
        private const uint AsyncMask = 0x100;
        private const uint NonFunctionMask = 0x200;
        private const uint SubroutineMask = 0x400;
        private const uint SubSystemMask = 0x800;
        private const uint ReentrantWithStaticAppEventMask = 0x1000;

        /// <summary>
        /// Instance constructor
        /// </summary>
        /// <param name="value">The raw settings value.</param>
        public ConnectorPaneSettings(uint value)
        {
            _value = value;
        }

        /// <summary>
        /// Settings value
        /// </summary>
        public uint Value => _value;

        /// <summary>
        /// Async
        /// </summary>
        public bool Async
        {
            // Convert.ToBoolean returns true for any nonzero masked result; for example, 0x100 &
            // 0x100 is 0x100, so Async reads true.
            get { return Convert.ToBoolean(_value & AsyncMask); }
            // Setting ORs the mask in, and clearing ANDs with its complement; for example, 0x300
            // with Async cleared becomes 0x200. Because this is a struct, setting a property on a
            // copy leaves the original unchanged.
            set { _value = value ? (_value | AsyncMask) : (_value & (~AsyncMask)); }
        }

        /// <summary>
        /// Non_Function
        /// </summary>
        public bool NonFunction
        {
            get { return Convert.ToBoolean(_value & NonFunctionMask); }
            set { _value = value ? (_value | NonFunctionMask) : (_value & (~NonFunctionMask)); }
        }

        /// <summary>
        /// Subroutine
        /// </summary>
        public bool Subroutine
        {
            get { return Convert.ToBoolean(_value & SubroutineMask); }
            set { _value = value ? (_value | SubroutineMask) : (_value & (~SubroutineMask)); }
        }

        /// <summary>
        /// Subsystem
        /// </summary>
        public bool SubSystem
        {
            get { return Convert.ToBoolean(_value & SubSystemMask); }
            set { _value = value ? (_value | SubSystemMask) : (_value & (~SubSystemMask)); }
        }

        /// <summary>
        /// ReentrantWithStaticAppEvent
        /// </summary>
        public bool ReentrantWithStaticAppEvent
        {
            get { return Convert.ToBoolean(_value & ReentrantWithStaticAppEventMask); }
            set { _value = value ? (_value | ReentrantWithStaticAppEventMask) : (_value & (~ReentrantWithStaticAppEventMask)); }
        }

        /// <inheritdoc />
        public bool Equals(ConnectorPaneSettings other)
        {
            return _value == other._value;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // A null or a boxed object of any other type compares unequal; a boxed
            // ConnectorPaneSettings is unboxed and compared by raw value.
            return obj is ConnectorPaneSettings && Equals((ConnectorPaneSettings)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the raw word, so values equal under Equals share a hash code.
            return _value.GetHashCode();
        }

        /// <summary>
        /// Equals operator
        /// </summary>
        public static bool operator ==(ConnectorPaneSettings left, ConnectorPaneSettings right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Not equals operator
        /// </summary>
        public static bool operator !=(ConnectorPaneSettings left, ConnectorPaneSettings right)
        {
            return !left.Equals(right);
        }
    }
}
