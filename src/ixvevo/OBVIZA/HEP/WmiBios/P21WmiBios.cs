/*
 * Implements the P21 key provisioning calls by packing arguments into byte payloads and sending
 * them through IBiosWmiInterface as Hep commands with a P21CommandType sub-command. Each call
 * checks sizes first, then runs the WMI call under one static lock. A failed WMI invocation maps
 * to BiosReturnCode.Exception, so the single return value covers both transport and BIOS failures.
 * Only GetP21State reads data back, parsing it with P21State.FromBiosBlob.
 */
using System;
using ixvevo.OBVIZA.HEP.Logger;
using ixvevo.OBVIZA.HEP.Helper;
using ixvevo.OBVIZA.HEP.Bios;

namespace ixvevo.OBVIZA.HEP.WmiBios
{
    class P21WmiBios :IP21WmiBios
    {
        /// <summary>
        /// Static, so BIOS calls from every instance of this class run one at a time.
        /// </summary>
        private static Object locker = new object();
        private IBiosWmiInterface _BiosWmiInterface;

        public P21WmiBios(IBiosWmiInterface biosWmiInterface = null)
        {
            HpLogger.Log.Information("Init...");

            // Without an argument the WMI-backed interface is built, which probes the system
            // immediately.
            _BiosWmiInterface = biosWmiInterface ?? new BiosWmiInterface();
        }

        public BiosReturnCode GetP21State(out P21State state)
        {
            HpLogger.Log.TraceIn();
            HpLogger.Log.Information("Get State...");

            int hr;
            BiosReturnCode retVal = BiosReturnCode.Success;
            // Callers get a default state, with ProvisionState NotSupported, whenever no data
            // comes back.
            state = new P21State();

            lock (locker)
            {
                byte[] dataIn = new byte[0];
                byte[] dataOut = null;
                // Empty input with a 1024-byte reply, the exact size P21State.FromBiosBlob reads.
                hr = _BiosWmiInterface.ExecuteWmiMethod(
                    BiosCommands.Hep,
                    (uint)P21CommandType.GetP21State,
                    0,
                    SizeOut.SIZE_1024,
                    out retVal,
                    dataIn,
                    out dataOut);
                // A failed call (hr not 0) leaves retVal at Success, so our own error stands in for
                // it; the same check follows every call below.
                if (hr != 0) retVal = BiosReturnCode.Exception;

                HpLogger.Log.Verbose(
                    string.Format("Get P21 State. Return code: {0} HRESULT: {1}", retVal, hr));

                if (dataOut != null)
                {
                    state = P21State.FromBiosBlob(dataOut);
                }
            }

            HpLogger.Log.TraceOut();
            return retVal;
        }

        public BiosReturnCode ProvisionP21PublicKeys(byte[] p21SignedNonce, byte[] p21SignMod, byte[] p21KekMod)
        {
            HpLogger.Log.TraceIn();

            int hr;
            var retVal = BiosReturnCode.Success;

            // Wrong lengths throw here rather than return InvalidDataSize as the other methods do.
            if (p21SignedNonce.Length != 256)
            {
                throw new ArgumentException("P21 provisioning nonce signature must be 256 bytes in length.");
            }

            if (p21SignMod.Length != 256)
            {
                throw new ArgumentException("P21Sign public key modulus must be 256 bytes in length.");
            }

            if (p21KekMod.Length != 256)
            {
                throw new ArgumentException("P21Kek public key modulus must be 256 bytes in length.");
            }

            lock (locker)
            {
                // The payload is 768 bytes: signed nonce, then the P21Sign modulus, then the
                // P21Kek modulus.
                var dataIn = ByteHelper.Combine(new[] { p21SignedNonce, p21SignMod, p21KekMod });

                byte[] dataOut;
                hr = _BiosWmiInterface.ExecuteWmiMethod(
                    BiosCommands.Hep,
                    (uint)P21CommandType.ProvisionP21PublicKeys,
                    (uint)dataIn.Length,
                    SizeOut.SIZE_0,
                    out retVal,
                    dataIn,
                    out dataOut);
                if (hr != 0) retVal = BiosReturnCode.Exception;
            }

            HpLogger.Log.TraceOut();
            return retVal;
        }

        public BiosReturnCode ProvisionP21Kek(byte[] bap, byte[] p21Kek)
        {
            HpLogger.Log.TraceIn();

            int hr;
            var retVal = BiosReturnCode.Success;

            // Size checks return InvalidDataSize without contacting the BIOS; bap may be null but
            // p21Kek may not.
            if (bap !=null)
            {
                if (bap.Length> 64)
                {
                    return BiosReturnCode.InvalidDataSize;
                }
            }

            // 4031 is the largest key that keeps the 65-byte header plus key within 4096 bytes.
            if (p21Kek.Length > 4031)
            {
                return BiosReturnCode.InvalidDataSize;
            }

            lock (locker)
            {
                // Byte 0 holds the bap length (0 when bap is null), bytes 1 to 64 hold bap
                // zero-padded, and p21Kek starts at 65. A 20-byte bap and a 300-byte key give 365
                // bytes with dataIn[0] = 20.
                var dataIn = new byte[65 + p21Kek.Length];

                //create space for bap. If bap is null we send 0 byte
                int index = 0;
                if (bap != null)
                {
                    dataIn[index] = (byte)bap.Length;
                    index = 1;
                    System.Buffer.BlockCopy(bap, 0, dataIn, index, bap.Length);
                    HpLogger.Log.Verbose("BAP=" + bap.ToString());
                    HpLogger.Log.Verbose(
                               string.Format("BAP size={0}",bap.Length));

                }
                //assign 64 bytes as bap space
                index = 65;
                System.Buffer.BlockCopy(p21Kek, 0, dataIn, index, p21Kek.Length);
                HpLogger.Log.Verbose(
                    string.Format("dataIn size = {0}", dataIn.Length));
                HpLogger.Log.Verbose(
                           string.Format("dataIn[0] = {0}", dataIn[0]));
                byte[] dataOut;
                // Sent with the same sub-command as ProvisionP21PublicKeys, so only the payload
                // layout differs.
                hr = _BiosWmiInterface.ExecuteWmiMethod(
                    BiosCommands.Hep,
                    (uint)P21CommandType.ProvisionP21PublicKeys,
                    (uint)dataIn.Length,
                    SizeOut.SIZE_0,
                    out retVal,
                    dataIn,
                    out dataOut);
                if (hr != 0) retVal = BiosReturnCode.Exception;
                HpLogger.Log.Verbose(
                    string.Format("ProvisionP21PublicKeys. Return code: {0} HRESULT: {1}", retVal, hr));
            }

            HpLogger.Log.TraceOut();
            return retVal;
        }

        public BiosReturnCode UpdateP21SignPublicKey(byte[] p21Blob, byte[] p21Signature)
        {
            HpLogger.Log.TraceIn();

            int hr;
            BiosReturnCode retVal = BiosReturnCode.Success;

            // The blob must be exactly 260 bytes and the signature 256; either mismatch returns
            // before the lock.
            if (p21Blob.Length != 260)
            {
                return BiosReturnCode.InvalidDataSize;
            }

            if (p21Signature.Length != 256)
            {
                return BiosReturnCode.InvalidDataSize;
            }

            lock (locker)
            {
                // The signature comes first: 256 + 260 = 516 bytes.
                byte[] dataIn = ByteHelper.Combine(new[] { p21Signature, p21Blob });

                byte[] dataOut;

                // Shares the UpdateDeprovisionP21SignPublicKey sub-command with
                // UpdateDeprovisionP21PublicKeys below.
                hr = _BiosWmiInterface.ExecuteWmiMethod(
                    BiosCommands.Hep,
                    (uint)P21CommandType.UpdateDeprovisionP21SignPublicKey,
                    (uint)dataIn.Length,
                    SizeOut.SIZE_0,
                    out retVal,
                    dataIn,
                    out dataOut);
                if (hr != 0) retVal = BiosReturnCode.Exception;

                HpLogger.Log.Verbose(
                    string.Format("UpdateDeprovisionP21SignPublicKey. Return code: {0} HRESULT: {1}", retVal, hr));
            }

            HpLogger.Log.TraceOut();
            return retVal;
        }

        public BiosReturnCode UpdateDeprovisionP21PublicKeys(UpdateDeprovisionP21PublicKeysCommand command, byte[] commandSignature)
        {
            HpLogger.Log.TraceIn();
            int hr;
            BiosReturnCode retVal = BiosReturnCode.Success;
            // No size checks here: the payload is commandSignature followed by the command struct
            // marshalled with ByteHelper.GetBytes, so its length follows that struct's marshalled
            // size.
            lock (locker)
            {
                //Get the signature as a byte array for transfer over WMI.
                byte[] dataIn = ByteHelper.Combine(new[] { commandSignature, ByteHelper.GetBytes(command) });

                byte[] dataOut;

                hr = _BiosWmiInterface.ExecuteWmiMethod(
                    BiosCommands.Hep,
                    (uint)P21CommandType.UpdateDeprovisionP21SignPublicKey,
                    (uint)dataIn.Length,
                    SizeOut.SIZE_0,
                    out retVal,
                    dataIn,
                    out dataOut);
                if (hr != 0) retVal = BiosReturnCode.Exception;

                HpLogger.Log.Verbose(
                    string.Format("UpdateDeprovisionP21SignPublicKey. Return code: {0} HRESULT: {1}", retVal, hr));
            }

            HpLogger.Log.TraceOut();
            return retVal;
        }
 }
}
