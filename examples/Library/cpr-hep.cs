// Library example for the CPR library (commands and settings) and the HEP BIOS interface, for Mono's C# shell;
// README shows the command that runs it on the sample machine.
using ixvevo.OBVIZA.HEP.Bios;
using Cpr = ixvevo.Platform.CPR_WMI_Provider.Common;
using Hep = com.hp.dfm.blackjack.provider.hep.Common.Bios;

// 1. A CPR schedule command turned into bytes and back.
var schedule = new Cpr.Bios.ScheduleCprCommand
{
    OsRecoveryCounter = 1,
    ScheduledDays = Cpr.Bios.CprScheduledDays.Monday | Cpr.Bios.CprScheduledDays.EveryWeek,
    ScheduledHour = 23,
    ScheduledMinute = 30,
    ScheduledWindowSize = 2
};
byte[] commandBytes = schedule.GetBytes();
Console.WriteLine("Schedule command bytes: " + BitConverter.ToString(commandBytes));
Console.WriteLine("Scheduled days read back: " + Cpr.Bios.ScheduleCprCommand.FromBytes(commandBytes).ScheduledDays);

// 2. CustomKeyPath written to the registry, read back, and removed again by null.
Cpr.AppSettings.CustomKeyPath = @"C:\keys";
Console.WriteLine("CustomKeyPath: " + Cpr.AppSettings.CustomKeyPath);
Cpr.AppSettings.CustomKeyPath = null;
Console.WriteLine("CustomKeyPath after null: " + (Cpr.AppSettings.CustomKeyPath ?? "(none)"));

// 3. The HEP state asked of the firmware and decoded.
var bios = new Hep.BiosWmiInterface();
BiosReturnCode returnCode;
byte[] dataOut;
int result = bios.ExecuteWmiMethod(BiosCommands.Hep, (uint)HepCommandType.GetState, 0, SizeOut.SIZE_1024, out returnCode, new byte[0], out dataOut);
Console.WriteLine("ExecuteWmiMethod: " + result + ", BIOS return code: " + returnCode);
if (result == 0 && returnCode == BiosReturnCode.Success)
{
    var state = Hep.BiosHepState.FromBiosBlob(dataOut);
    Console.WriteLine("Activation state: " + state.ActivationState + ", version " + state.MajorVersion + "." + state.MinorVersion
        + ", restarts " + state.HepRestartCount + " of " + state.HepRestartMax);
}
