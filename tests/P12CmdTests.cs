/*
 * Checks the static P12_CMD tables. Func_cmd turns a command name into bytes ending in CR LF.
 * Func_receive turns a reply into text whose meaning depends on the command that was last sent.
 */
using System.Text;
using GpibIO;
using Xunit;

public class P12CmdTests
{
    private static string Text(byte[] bytes) => Encoding.ASCII.GetString(bytes);

    [Fact]
    public void Func_cmd_builds_the_command_bytes()
    {
        Assert.Equal("Q\r\n", Text(P12_CMD.Func_cmd("Pass Input")));
        Assert.Equal("G#003\r\n", Text(P12_CMD.Func_cmd("Multiple Channel Parameters Request")));
        Assert.Equal("f1\r\n", Text(P12_CMD.Func_cmd("Hot Chuck Probing Temperature Request")));
        // The bytes after the sign are raw values, not ASCII digits.
        Assert.Equal(new byte[] { (byte)'I', (byte)'+', 0, 0, 0, 0, 1, 0, 1, 0x0D, 0x0A }, P12_CMD.Func_cmd("X Index Drive"));
        // An unknown name falls back to "*IDN?" with no CR LF.
        Assert.Equal("*IDN?", Text(P12_CMD.Func_cmd("No Such Command")));
    }

    [Fact]
    public void Func_receive_decodes_by_the_last_command()
    {
        byte[] code(char c) => new[] { (byte)c };
        // The same code byte decodes to different texts depending on the second argument, so a
        // caller must pass the command it last sent; StartsWith allows for text that follows.
        Assert.StartsWith("X Axis Drive Complete", P12_CMD.Func_receive(code('A'), "X Index Drive"));
        Assert.StartsWith("X Index Complete", P12_CMD.Func_receive(code('A'), "Test Start"));
        Assert.StartsWith("Forced End", P12_CMD.Func_receive(code('K'), "Transfer to Reference Die"));
        Assert.StartsWith("At the Time of Forced End", P12_CMD.Func_receive(code('K'), "Designated Coordinate Indexing"));
        Assert.StartsWith("Wafer End", P12_CMD.Func_receive(code('K'), "Test Start"));
        Assert.StartsWith("Transfer Destination is Off Wafer", P12_CMD.Func_receive(code('O'), "Y Axis Drive"));
        Assert.StartsWith("Outside Probe Area", P12_CMD.Func_receive(code('O'), "Test Start"));

        // Six raw values decode to a three-digit X and a three-digit Y only after Current XY
        // Coordinates; after Test Start the same bytes give null, as does an unknown code.
        byte[] digits = { 1, 2, 3, 4, 5, 6 };
        Assert.StartsWith("X:123,Y:456", P12_CMD.Func_receive(digits, "Current XY Coordinates"));
        Assert.Null(P12_CMD.Func_receive(digits, "Test Start"));
        Assert.Null(P12_CMD.Func_receive(code('z'), "Test Start"));
    }
}
