/*
 * Runs a sequence through the Lua function ValidateFilterString of the module given to the base
 * constructor, and passes the call's results to ReadResults to get the pass flag and outputString.
 */
using NLua;
using NLua.Exceptions;

using static Gurock.SmartInspect.SiAuto;

namespace PAConfigData
{
    public class ZapFaultIndicationFilter : LuaBase
    {
        public ZapFaultIndicationFilter(string luaModule) : base(luaModule)
        { }

        public bool TestSequence(string sequence, out string outputString)
        {
            Main.EnterMethod(this);

            outputString = string.Empty;

            // fn is null if the function is missing, which is treated as a failed validation.
            LuaFunction fn = GetLuaFunction("ValidateFilterString");
            try
            {
                return ReadResults(fn?.Call(sequence), out outputString);
            }
            catch (LuaException e)
            {
                Main.LogException("LuaException", e);
            }
            finally
            {
                Main.LeaveMethod(this);
            }

            // Reached only after a LuaException has been logged; exceptions of other types are not
            // caught here and reach the caller.
            return false;
        }
    }
}
