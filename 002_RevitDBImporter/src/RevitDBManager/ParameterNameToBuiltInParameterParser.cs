/*
 * Maps a property's Type string to a Revit BuiltInParameter by the member's exact, case-sensitive
 * name.
 */
using Autodesk.Revit.DB;
using System;

namespace RevitDBImporter.RevitDBManager
{
    public static class ParameterNameToBuiltInParameterParser
    {
        public static BuiltInParameter Parse(string parameterName)
        {
            return (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), parameterName);
        }

        /// <summary>
        /// Guards Parse. A null name returns false instead of throwing, and IsDefined accepts only
        /// a defined member name.
        /// </summary>
        public static bool BuiltinParameterExists(string parameterName)
        {
            if (parameterName != null)
                return Enum.IsDefined(typeof(BuiltInParameter), parameterName);
            else
                return false;
        }
    }
}
