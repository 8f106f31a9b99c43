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

            // fn is null if the function is missing. values is then null and values[0] throws
            // NullReferenceException, which the LuaException catch does not handle.
            LuaFunction fn = GetLuaFunction("ValidateFilterString");
            try
            {
                object[] values = fn?.Call(sequence) as object[];
                // Lua convention: a nil first result means failure, with the error text as the
                // second result. Otherwise the first result is the validated output.
                if (values[0] == null)
                {
                    outputString = values[1].ToString();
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
