// Stand-in for OneWay, the licence component: it always refuses, with 0 trial days left, whatever it is given.
namespace mcePhone.Utils
{
    public static class OneWay
    {
        public static int AppStatus(string password)
        {
            return 0;
        }
    }
}
