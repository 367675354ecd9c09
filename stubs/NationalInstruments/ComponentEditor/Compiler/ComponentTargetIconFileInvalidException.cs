// Stand-in for the host framework's ComponentTargetIconFileInvalidException: an application's icon file cannot be used.
using System;

namespace NationalInstruments.ComponentEditor.Compiler
{
    public class ComponentTargetIconFileInvalidException : Exception
    {
        public ComponentTargetIconFileInvalidException(string message)
            : base(message)
        {
        }
    }
}
