/*
 * Hosts an NLua interpreter that runs a Lua module file, which must return a table of functions as
 * its first value. Derived classes look functions up by name and read their return values through
 * ReadResults. The protected constructor sets up the interpreter with UTF-8 strings and CLR
 * package access. The public constructor loads the module and logs and rethrows any Lua error.
 * Dispose releases the function table before the interpreter and does nothing on later calls.
 */
using NLua;
using NLua.Exceptions;
using System;
using System.Text;
using Gurock.SmartInspect;

namespace PAConfigData
{
    public class LuaBase : IDisposable
    {
        protected Lua _lua;
        private LuaTable _luaFunctions;
        private bool disposed;

        protected LuaBase()
        {
            _lua = new Lua();
            _lua.State.Encoding = Encoding.UTF8;
            _lua.LoadCLRPackage();
        }

        public LuaBase(string luaModuleFile) : this()
        {
            try
            {
                var results = _lua.DoFile(luaModuleFile);
                // If the module returns nothing, or its first value is not a table, this stays
                // null and every later lookup returns null.
                _luaFunctions = results?[0] as LuaTable;
            }
            catch (LuaException ex)
            {
                SiAuto.Main.LogException(ex);
                throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // The table belongs to the interpreter, so it is released first, while the
                // interpreter is still alive.
                _luaFunctions?.Dispose();
                _luaFunctions = null;

                _lua?.Dispose();
                _lua = null;
            }

            disposed = true;
        }

        protected LuaFunction GetLuaFunction(string functionName)
        {
            try
            {
                // Returns null when the name is missing or names a non-function value; lookup
                // exceptions are logged and also lead to null.
                return _luaFunctions?[functionName] as LuaFunction;
            }
            catch (LuaException ex)
            {
                SiAuto.Main.LogException("LuaException", ex);
            }
            catch (Exception ex)
            {
                SiAuto.Main.LogException("Exception", ex);
            }

            return null;
        }

        /// <summary>
        /// Reads a check function's results by the Lua convention: a nil first result means
        /// failure, with the error text as the second result; otherwise the first result is the
        /// output. No results (a missing function gives null) are a failure too.
        /// </summary>
        protected static bool ReadResults(object[] values, out string outputString)
        {
            outputString = string.Empty;
            if (values == null || values.Length == 0)
            {
                return false;
            }

            if (values[0] == null)
            {
                // Example: the results (nil, "bad step 3") give false with outputString "bad step
                // 3", and (nil) alone gives false with an empty string.
                outputString = values.Length > 1 ? values[1]?.ToString() ?? string.Empty : string.Empty;
                return false;
            }

            outputString = values[0].ToString();
            return true;
        }
    }
}
