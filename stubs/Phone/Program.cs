// Stand-in for the handheld: the start of the app. Prints the screen after each input and takes
// one command a line ("help" lists them). An argument is the encrypted launch setting.
using Phone;

bool blnActing = true;
var handheld = new Handheld { Quit = () => Environment.Exit(0) };
// An alert the app raises by itself (the timed update check) is shown when it comes.
handheld.AlertArrived = () => { if (!blnActing) Console.Write(handheld.Screen()); };
handheld.Start(args.Length > 0 ? args[0] : null);
Console.Write(handheld.Screen());
blnActing = false;

string strLine;
while ((strLine = Console.ReadLine()) != null)
{
    blnActing = true;
    List<string> words = Commands.Split(strLine);
    if (words.Count > 0 && words[0] == "quit") break;
    try
    {
        if (words.Count > 0) Commands.Run(handheld, words);
        else handheld.Settle();
    }
    catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is ArgumentOutOfRangeException)
    {
        Console.WriteLine("? " + ex.Message);
    }
    Console.Write(handheld.Screen());
    blnActing = false;
}
