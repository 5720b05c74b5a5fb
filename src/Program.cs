/*
 * Downloads a root certificate over HTTP and adds it to the current user's trusted root store,
 * unless a matching certificate is already there. Main sets the shared message-box caption and
 * then calls InstallCert. InstallCert checks the store, calls GetNTUCA for the certificate bytes
 * and adds the parsed certificate. GetNTUCA returns null when the request fails, and InstallCert
 * then stops without installing.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace TalviFen
{
    static class Program
    {
        /// <summary>
        /// Title for every message box, so it must be set before InstallCert runs.
        /// </summary>
        public static string caption;
        [STAThread]
        static void Main()
        {
            caption = "範例大學根憑證安裝程式v0.1";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            InstallCert();
        }

        public static byte[] GetNTUCA()
        {
            var url = "http://certs.university.example/files/rootca.crt";
            WebRequest webreq = WebRequest.Create(url);
            webreq.ContentType = "application/octet-stream";

            HttpWebResponse resp = null;
            byte[] cerdata = null;
            try
            {
                resp = (HttpWebResponse)webreq.GetResponse();
                // A known length preallocates the buffer, while a negative (unknown) length starts
                // empty and grows in the loop below.
                cerdata = new byte[resp.ContentLength < 0 ? 0 : resp.ContentLength];
                Stream stream = resp.GetResponseStream();
                int offset = 0;
                // With an unknown length the loop runs until Read returns 0. For example, 5000
                // bytes grow the buffer to 4096 and then 8192, and it is trimmed back to 5000
                // afterward.
                while (offset < cerdata.Length || resp.ContentLength < 0)
                {
                    if (offset == cerdata.Length)
                        Array.Resize(ref cerdata, offset + 4096);
                    int read = stream.Read(cerdata, offset, cerdata.Length - offset);
                    if (read == 0)
                        break;
                    offset += read;
                }
                if (resp.ContentLength < 0)
                    Array.Resize(ref cerdata, offset);
            }
            catch (WebException e)
            {
                MessageBox.Show("無法取得範例大學根憑證:" + e.Message, caption);
                // Exit does not leave this method, so cerdata is still returned as null.
                Application.Exit();
            }
            finally
            {
                if (resp != null)
                    resp.Close();
            }
            return cerdata;
        }

        private static void InstallCert()
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            // The store counts as already installed only when exactly one certificate matches, so
            // zero or several matches go on to install.
            var ntuca = store.Certificates.Find(X509FindType.FindBySubjectName, "JALNORIO CA", true);
            if (ntuca.Count == 1)
            {
                MessageBox.Show("您已安裝範例大學根憑證!", caption);
                store.Close();
                return;
            }
            store.Close();
            // The first open used default read-only access, so writing needs this reopen.
            store.Open(OpenFlags.ReadWrite);
            var cerdata = GetNTUCA();
            if (cerdata == null)
            {
                store.Close();
                return;
            }
            var cert = new X509Certificate2(cerdata);
            MessageBox.Show("開始安裝範例大學根憑證,下個視窗會提示您是否安裝憑證,請選擇是(Y)", caption);
            // Adding to the user root store brings up the Windows confirmation dialog that the
            // previous message warns about.
            store.Add(cert);
            MessageBox.Show("安裝完成!", caption);
            store.Close();
        }
    }
}
