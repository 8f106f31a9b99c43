using NLua;
using NLua.Exceptions;

using static Gurock.SmartInspect.SiAuto;

namespace PAConfigData
{
    /// <summary>
    /// Validates filter strings with the Lua function ValidateFilterString from the given module.
    /// </summary>
    public class ZapFaultIndicationFilter : LuaBase
    {
        public ZapFaultIndicationFilter(string luaModule) : base(luaModule)
        { }

        public bool TestSequence(string sequence, out string outputString)
        {
            Main.EnterMethod(this);

            outputString = string.Empty;

            // fn is null if the function is missing. values is then null, which is treated
            // as a failed validation.
            LuaFunction fn = GetLuaFunction("ValidateFilterString");
            try
            {
                object[] values = fn?.Call(sequence) as object[];
                if (values == null || values.Length == 0)
                {
                    return false;
                }
                // Lua convention: a nil first result means failure, with the error text as the
                // second result. Otherwise the first result is the validated output.
                if (values[0] == null)
                {
                    outputString = values.Length > 1 ? values[1]?.ToString() ?? string.Empty : string.Empty;
                    return false;
                }

                outputString = values[0].ToString();
                return true;
            }
            catch (LuaException e)
            {
                Main.LogException("LuaException", e);
            }
            finally
            {
                Main.LeaveMethod(this);
            }

            return false;
        }
    }
}
