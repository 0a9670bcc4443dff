using System;
using System.IO;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Cashiering.Tests
{
    /// <summary>Points the store at a fresh copy of the data the program starts with.</summary>
    public static class TestData
    {
        public static void Fresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cashiering-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            ServerApplication.DataDirectory = dir;
        }

        public static IAccessUser User(string name)
        {
            AccessUser user = new AccessUser { UserName = name };
            user.Load();
            return user;
        }
    }
}
