// Stand-in for the maker's ftpservertransfer assembly, which cannot be had. The real one uploads
// a file to the database server; here the server's directory, gcOracledmpdir, is a folder on
// this machine, so the upload is a copy into it under the remote name.
using System;
using System.IO;

namespace ftpservertransfer
{
    public static class WebRequestput
    {
        /// <summary>
        /// Copies tcLocalfile into gcOracledmpdir as tcRemotefile. gcErrormessage starts with "OK"
        /// on success, and holds the reason otherwise.
        /// </summary>
        public static void Serverfileupload(string tcServer, string tcLocalfile, string tcRemotefile, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                File.Copy(tcLocalfile, Path.Combine(loLdcommon.gcOracledmpdir, tcRemotefile), true);
                loLdcommon.gcErrormessage = "OK: " + tcRemotefile + " uploaded";
            }
            catch (Exception loErr)
            {
                loLdcommon.gcErrormessage = "Upload failed: " + loErr.Message;
            }
        }
    }
}
