/*
 * Runs the test_seq function of a Lua module loaded through LuaBase on a sequence string, and
 * reports success and an output or error text following the ReadResults convention.
 */
using Gurock.SmartInspect;
using NLua;
using NLua.Exceptions;

namespace PAConfigData
{
    public class ZapAlarmSeqSim:LuaBase
    {
        public ZapAlarmSeqSim(string luaModule)
            :base(luaModule)
        {

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public bool TestSequence(string sequence, out string outputString)
        {
            outputString = string.Empty;

            var luaFunc = GetLuaFunction("test_seq");

            try
            {
                // A missing function leaves luaFunc null, so Call is skipped and ReadResults gets
                // null, returning false with an empty output.
                return ReadResults(luaFunc?.Call(sequence), out outputString);
            }
            catch (LuaException ex)
            {
                // A Lua runtime error skips ReadResults, so the method returns false with
                // outputString still empty.
                SiAuto.Main.LogException("LuaException",ex);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, this, "SetSchemapath");
            }
            return false;
        }
    }
}
