/*
 * Defines HEP command payloads: a packed struct for deactivation and a class that serialises a
 * manifest command.
 */
using System.Runtime.InteropServices;
using ixvevo.OBVIZA.HEP.Helper;

namespace ixvevo.OBVIZA.HEP.WmiBios
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeactivateHepCommand
    {
        public ushort HepCommandWmiKind;
        public int TimeStamp;
    }

    public class SendManifestCommand
    {
        public ushort HepCommandWmiKind;
        public int TimeStamp;
        public byte[] Manifest;

        public byte[] GetBytes()
        {
            if (Manifest == null)
            {
                throw new System.Exception("Manifest cannot be null");
            }

            // The layout is a 2-byte kind, a 4-byte timestamp, a 2-byte manifest length and then
            // the manifest, so 100 manifest bytes give 108. The length field holds Manifest.Length
            // cast to ushort.
            byte[] kind = System.BitConverter.GetBytes(HepCommandWmiKind);
            byte[] ts = System.BitConverter.GetBytes(TimeStamp);
            byte[] len = System.BitConverter.GetBytes((ushort)Manifest.Length);

            return ByteHelper.Combine(new[] { kind, ts, len, Manifest });
        }
    }
}
