/*
 * Keeps one shared repository instance, created once by the static constructor, which also builds
 * the schema folder path from the common application data folder and the main version. Building
 * the instance runs a Lua script from the working directory's LuaScripts folder and disposes the
 * Lua state afterwards.
 */
using System;
using System.IO;
using NLua;
using PAConfigData.Interfaces;
using PACommon;

namespace PAConfigData
{
    public class DataRepository : IDataRepository
    {
        private static readonly DataRepository instance;
        private string _database;

        /// <summary>
        /// Runs once before the type is first used, so Instance is already set when read; an
        /// exception from the script or the path lookup surfaces as a type initialization error.
        /// </summary>
        static DataRepository()
        {
            instance = new DataRepository();
            SchemaPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo",CommonFunctions.GetEMTMainVersion(),"Schemas");
        }

        private DataRepository()
        {
            string luascript = Path.Combine(Directory.GetCurrentDirectory(), "LuaScripts", "reg_dump.lua");

            using (Lua lua = new Lua())
            {
                object[] val = lua.DoFile(luascript);
            }
          
        }

        /// <summary>
        /// Hol eine Instanz des Data Repository.
        /// </summary>
        public static DataRepository Instance
        {
            get { return instance; }
        }

        public string DataBase
        {
            get { return _database; }
            set
            {
                if (value == _database) return;
                _database = value;
            }
        }

        private static readonly string SchemaPath;
    }
}
