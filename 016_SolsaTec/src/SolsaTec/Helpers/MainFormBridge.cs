using log4net;
using System;
using System.Reflection;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Calls on the main form (SolsaTec.GUI.RenleniaGUI.Instance) made by non-GUI code: refresh the
    /// recent list, show a balloon, show the .NET upgrade dialog. The form is looked up by name so
    /// that these helpers build, and keep working without a window, while the GUI area is out of
    /// the build; a call whose form or method is missing is logged and dropped. Once RenleniaGUI is
    /// built again the callers may go back to calling it directly.
    /// </summary>
    internal static class MainFormBridge
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainFormBridge));
        internal const string MAIN_FORM_TYPE_NAME = "SolsaTec.GUI.RenleniaGUI";

        /// <summary>RenleniaGUI.Instance, or null when the form is not in this build.</summary>
        internal static object Instance
        {
            get
            {
                Type formType = typeof(MainFormBridge).Assembly.GetType(MAIN_FORM_TYPE_NAME, false);
                if (formType == null)
                {
                    return null;
                }
                const BindingFlags anyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                PropertyInfo property = formType.GetProperty("Instance", anyStatic);
                if (property != null)
                {
                    return property.GetValue(null, null);
                }
                FieldInfo instanceField = formType.GetField("Instance", anyStatic);
                return instanceField != null ? instanceField.GetValue(null) : null;
            }
        }

        /// <summary>Calls the form's method of that name with these arguments, if both exist.</summary>
        internal static void Call(string methodName, params object[] args)
        {
            object form = Instance;
            if (form == null)
            {
                log.Debug("No main form in this build; dropped " + methodName);
                return;
            }
            MethodInfo method = form.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                log.Warn("The main form has no method " + methodName);
                return;
            }
            method.Invoke(form, args);
        }
    }
}
