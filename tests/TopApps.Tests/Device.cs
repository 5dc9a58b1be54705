using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TopApps.Tests
{
    /// <summary>
    /// Starts the app on the phone stand-in as a new process would: the app's static state reset,
    /// a German phone with the given SIM.
    /// </summary>
    public static class Device
    {
        public static Phone Boot(string imsi = "262011234567890")
        {
            foreach (Type type in typeof(TopApps.App).Assembly.GetTypes())
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            Environment.SetEnvironmentVariable("PHONE_SIM_IMSI", imsi);
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
            return Phone.Start();
        }

        /// <summary>
        /// A phone on which the app has never run.
        /// </summary>
        public static Phone New(string imsi = "262011234567890")
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (string file in store.GetFileNames("*"))
                    store.DeleteFile(file);
            return Boot(imsi);
        }
    }
}
