/*
 * Two shared string constants, inlined at each place that reads them.
 */
namespace ALTALIX
{
    public class MyDeclaration
    {
        public const string SYNCFUSION_KEY = "YOUR_SYNCFUSION_LICENSE_KEY";

        public const string PASSWORD = "YOUR_PASSWORD";
    }
}
