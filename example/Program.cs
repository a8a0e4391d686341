using System;
using System.Linq;
using Microsoft.VisualBasic;

// Does a COM client's part: creates BriviNix.QRcode by its ProgId and calls one method late-bound,
// by name, with the command line's other arguments, as a macro does.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        object obj = Interaction.CreateObject("BriviNix.QRcode");
        object result = Interaction.CallByName(obj, args[0], CallType.Method, args.Skip(1).ToArray<object>());
        Console.WriteLine(result ?? "(null)");
    }
}
