/*
 * Sets the calling thread's UI and formatting cultures from the given culture name, and points the
 * generated resource class at the same culture so later string lookups use that language.
 */
namespace BeltaRex
{
    public class BeltaRexResUtil
    {
        //设置多语言
        public static void InitCultureWithShortLanguageName(string sLang)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(sLang, true);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(sLang, true);

            // 初始化资源
            Properties.BeltaRex.Culture = new System.Globalization.CultureInfo(sLang);
        }
    }
}
