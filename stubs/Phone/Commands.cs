// Stand-in for the handheld: the console's command words, one command a line.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Phone
{
    public static class Commands
    {
        public const string Help = @"commands ([n] = a number on the screen, or a button's text, an entry's placeholder, or #x:Name):
  type <n> <text>       type into an entry or search bar      tap <n>              tap a button
  search <n> [text]     press search on a search bar          pick <n> <choice>    choose a picker item
  date <n> <yyyy-MM-dd> set a date picker                     toggle <n>           toggle a switch
  select <list> <row>   select a list row                     taprow <list> <row>  tap a list row
  swipe <list> <row> <button>  swipe a row, tap a swipe button   tick <list> <row> tick a row's check box
  menu <item>           open an overflow menu item            back                 hardware back button
  up                    the navigation bar's back arrow (shown as ""< "" before the title)
  answer <button>       answer the alert                      scan <barcode>       scan a barcode
  (empty line)          show the screen again                 quit";

        /// <summary>Splits a line into words; double quotes keep spaces.</summary>
        public static List<string> Split(string strLine) =>
            Regex.Matches(strLine, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

        public static void Run(Handheld handheld, List<string> w)
        {
            string Rest(int intFrom) => string.Join(" ", w.Skip(intFrom));
            switch (w[0])
            {
                case "type": handheld.Type(w[1], Rest(2)); break;
                case "tap": handheld.Tap(Rest(1)); break;
                case "search": handheld.Search(w[1], w.Count > 2 ? Rest(2) : null); break;
                case "pick": handheld.Pick(w[1], Rest(2)); break;
                case "date": handheld.SetDate(w[1], DateTime.ParseExact(w[2], "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case "toggle": handheld.Toggle(w[1]); break;
                case "select": handheld.Select(w[1], int.Parse(w[2])); break;
                case "taprow": handheld.TapRow(w[1], int.Parse(w[2])); break;
                case "swipe": handheld.Swipe(w[1], int.Parse(w[2]), w.Count > 3 ? int.Parse(w[3]) : 1); break;
                case "tick": handheld.Tick(w[1], int.Parse(w[2])); break;
                case "menu": handheld.Menu(Rest(1)); break;
                case "back": handheld.Back(); break;
                case "up": handheld.Up(); break;
                case "answer": handheld.Answer(Rest(1)); break;
                case "scan": handheld.Scan(Rest(1)); break;
                default: Console.WriteLine(Help); break;
            }
        }
    }
}
