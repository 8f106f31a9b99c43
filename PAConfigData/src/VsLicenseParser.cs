/*
 * Loads license-parser.lua into an NLua interpreter and exposes its parse_license function. The
 * module's first return value must be a table holding that function; otherwise ParseLicense
 * returns null. Errors while loading the file are not caught and leave the constructor.
 */
using NLua;
using System;
using System.IO;
using System.Text;

namespace PAConfigData
{
    public class VsLicenseParser : IDisposable
    {
        private readonly Lua _lua;
        private LuaTable _luaFunctions;

        public VsLicenseParser()
        {
            // The file is resolved against the process's current working directory, not the folder
            // of the executable.
            var luaModuleFile = Path.Combine(Directory.GetCurrentDirectory(), "license-parser.lua");
                _lua = new Lua();
                _lua.State.Encoding = Encoding.UTF8;
                var results = _lua.DoFile(luaModuleFile);
                _luaFunctions = results?[0] as LuaTable;
        }

        public object[] ParseLicense(string license)
        {
            var licenseFunction = _luaFunctions?["parse_license"] as LuaFunction;
            // Returns the Lua function's results unchanged; returns null when the table or the
            // function is missing.
            return licenseFunction?.Call(license);
        }


        private bool disposedValue; // for dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _luaFunctions?.Dispose();
                    _lua?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
