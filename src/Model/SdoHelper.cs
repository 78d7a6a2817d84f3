/*
 * Reads and writes one named field on a COM object. It fetches the object's Fields collection
 * through late-bound reflection, then gets the Field by name. Read and Write release both COM
 * wrappers with FinalReleaseComObject once the value is copied. Callers of GetFields and GetField
 * own the objects those methods return.
 */
using System.Runtime.InteropServices;
using SdoEng;

namespace SOLVOVIO.Model
{
    public static class SdoHelper
    {
        public static void Write(object oObject, string fname, object value)
        {
            var fields = GetFields(oObject);
            var field = GetField(fields, fname);

            field.Value = value;
            Marshal.FinalReleaseComObject(field);
            Marshal.FinalReleaseComObject(fields);
        }

        public static object Read(object oObject, string fname)
        {
            
            var fields = GetFields(oObject);
            var field = GetField(fields, fname);

            var value = field.Value;

            Marshal.FinalReleaseComObject(field);
            Marshal.FinalReleaseComObject(fields);
            return value;


        }

        public static Field GetField(Fields fields, string fName)
        {
            // Item takes its key by ref as an object, so the name is first boxed into a local.
            object oFName = fName;
            return fields.Item(ref oFName);
        }

        public static Fields GetFields(object oObject)
        {

            // This is a late-bound property get, so it works on any object type that exposes a
            // Fields property.
            return (Fields)oObject.GetType().InvokeMember("Fields", System.Reflection.BindingFlags.GetProperty, null, oObject, null);
        }

        /// <summary>
        /// Invokes a parameterless Add method late-bound and returns its result without releasing
        /// it.
        /// </summary>
        public static object Add(object oObject)
        {
            return oObject.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, oObject, null);
        }
    }
}
