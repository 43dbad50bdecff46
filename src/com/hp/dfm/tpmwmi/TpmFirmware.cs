/*
 * The TPM firmware flash step: finds the flash tool TPMConfig.exe in the places the BCU is looked
 * for (the 32-bit and 64-bit Program Files MIK Client folders, then the current directory),
 * refuses a tool that is not signed by HP, and otherwise runs it hidden for the target firmware
 * family and returns its exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using com.hp.siam;
using com.hp.siam.tpm;

namespace com.hp.dfm.tpmwmi
{
    public class TpmFirmware
    {
        private const string TPMCONFIG_EXE = "TPMConfig.exe";
        private const string TPMCONFIG_EXE_IN_MIK = @"\HP\HP MIK Client\TPMConfig.exe";

        /// <summary>
        /// Flashes the TPM firmware of the target family and returns the flash tool's exit code,
        /// -104 when the tool is not found or -105 when it is not signed by HP.
        /// </summary>
        public int UpdateTPMFirmware(enTARGET_VER target)
        {
            State.logger.tracein("target = {0}", target);
            int iRet;

            string sToolPath = GetTpmConfigPath();
            if (string.IsNullOrEmpty(sToolPath))
            {
                State.logger.error("Could not find {0}", TPMCONFIG_EXE);
                iRet = (int)enTPM_STATUS_CODE.TPM_STATUS_MISSING_TPM_CONFIG;
            }
            else if (!ValidateSignature.CheckIfSignedByHP(sToolPath))
            {
                State.logger.error("{0} is not signed by HP", sToolPath);
                iRet = (int)enTPM_STATUS_CODE.TPM_STATUS_UNSIGNED_TPM_CONFIG;
            }
            else
            {
                Process tool = new Process();
                tool.StartInfo = new ProcessStartInfo {
                    FileName = sToolPath,
                    Arguments = target.ToString(),
                    WindowStyle = ProcessWindowStyle.Hidden };
                tool.Start();
                tool.WaitForExit();
                iRet = tool.ExitCode;
            }

            State.logger.traceout("iRet = {0}", iRet);
            return iRet;
        }

        /// <summary>
        /// First existing candidate: the x86 Program Files MIK Client folder, the 64-bit one, then
        /// the current directory; empty when none exists.
        /// </summary>
        private string GetTpmConfigPath()
        {
            string[] asCandidates = {
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + TPMCONFIG_EXE_IN_MIK,
                Environment.GetEnvironmentVariable("ProgramW6432") + TPMCONFIG_EXE_IN_MIK,
                Path.GetFullPath(TPMCONFIG_EXE),
            };
            foreach (string sCandidate in asCandidates)
            {
                if (File.Exists(sCandidate))
                {
                    return sCandidate;
                }
            }
            return "";
        }
    }
}
