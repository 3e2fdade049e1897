[assembly: System.Reflection.AssemblyVersion("2.0.0.0")]

namespace Demo
{
    public class Widget
    {
        public int Size { get; set; }

        public string Colour { get; set; }

        public void Spin()
        {
        }
    }

    public class Gadget
    {
        public void Press()
        {
        }
    }
}
