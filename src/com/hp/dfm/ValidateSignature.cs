/*
 * Checks that an executable carries an Authenticode signature whose signing certificate is
 * issued to HP Inc. and chains to a trusted root. Used before any signed tool is started.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using com.hp.siam;

namespace com.hp.dfm
    {
    public static class ValidateSignature
        {
        private const string SIGNER_NAME = "HP Inc.";

        /// <summary>
        /// True only when the file is Authenticode-signed with a certificate naming HP Inc. that
        /// chains to a trusted root; false for an unsigned, unreadable or otherwise signed file.
        /// </summary>
        public static bool CheckIfSignedByHP(string sPath)
            {
            bool bRet = false;
            try
                {
                X509Certificate2 cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(sPath));
                string sSigner = cert.GetNameInfo(X509NameType.SimpleName, false);
                if (SIGNER_NAME != sSigner)
                    {
                    State.logger.warning("'{0}' is signed by '{1}', not by {2}", sPath, sSigner, SIGNER_NAME);
                    }
                else
                    {
                    X509Chain chain = new X509Chain();
                    bRet = chain.Build(cert);
                    if (!bRet)
                        {
                        State.logger.warning("The signing certificate of '{0}' does not chain to a trusted root", sPath);
                        }
                    }
                }
            catch (Exception ex)
                {
                State.logger.warning("No valid signature found on '{0}': {1}", sPath, ex.Message);
                }
            return bRet;
            }
        }
    }
