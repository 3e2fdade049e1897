[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]

namespace Demo
{
    public class Widget
    {
        public int Size { get; set; }

        public void Spin()
        {
        }

        public void Stop()
        {
        }
    }
}
