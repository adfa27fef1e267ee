/*
 * Declares MyEntry, a Xamarin.Forms Entry subclass that so far adds no behaviour.
 */
using Xamarin.Forms;

namespace BuckShot
{
    public class MyEntry : Entry
    {
        public MyEntry()
        {
        }
    }
}
