/*
 * Builds an update package in the working directory. GenerateRelease first writes update.xml, a
 * manifest holding the entry assembly's version and the payload name, then zips the listed program
 * files into PostHelper.zip, the payload that manifest names. All file names are relative, so the
 * current directory must hold the built files.
 */
using System;
using System.IO;
using System.Reflection;
using Ionic.Zip;

namespace PostHelper.Helper
{
    public class CreateRelease
    {
        public CreateRelease()
        {

        }

        public void GenerateRelease()
        {
            // The manifest is written first; if that write throws, no zip is made.
            CreateXml();
            ZipExe();
        }

        private void CreateXml()
        {
            string updateXmlStr = 
@"<?xml version=""1.0"" encoding=""utf-8""?>
<Manifest version =""" + GetVersion() + @"""> 
    <RemoteConfigUri>http://updates.example/PostHelper/update.xml</RemoteConfigUri>
    <SecurityToken>YOUR_SECURITY_TOKEN</SecurityToken>
    <BaseUri>http://updates.example/PostHelper/</BaseUri>
    <Payload>PostHelper.zip</Payload>
</Manifest>";
            try
            {
                // A failed write is printed and stops the release, so no zip ships without a fresh
                // manifest.
                File.WriteAllText("update.xml", updateXmlStr);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        private void ZipExe()
        {
            using (ZipFile zip = new ZipFile())
            {
                // Every name is looked up in the current directory; the list is fixed here and has
                // to change along with the program's dependencies.
                string[] files_to_zip = 
                {
                    @"DotNetZip.dll",
                    @"MetroFramework.dll",
                    @"Newtonsoft.Json.dll",
                    @"QuateVik.dll",
                    @"System.Resources.Extensions.dll",
                    @"System.Memory.dll",
                    @"System.Buffers.dll",
                    @"System.Numerics.Vectors.dll",
                    @"System.Runtime.CompilerServices.Unsafe.dll",
                    @"PostHelper.exe"
                };

                foreach (string fi in files_to_zip)
                {
                    zip.AddFile(fi);
                }

                zip.Save("PostHelper.zip");
                System.Console.WriteLine("Done!");
            }
        }

        private string GetVersion()
        {
            // The version is taken from the process's entry executable, so the manifest gets the
            // version of whatever program runs this code.
            Assembly assembly = Assembly.GetEntryAssembly();
            AssemblyName assemblyName = assembly.GetName();
            var version = assemblyName.Version.ToString();
            return version;
        }
    }
}
