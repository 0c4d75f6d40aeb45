// Stands in for the proxy template that Civil 3D keeps beside its executable.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    using System;

    public class %SubassemblyClassName_Proxy%
    {
        private static void Answer(string call)
        {
            Console.WriteLine(call + ": %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
        }

        public void Draw()
        {
            Answer("Draw");
        }

        public void GetLogicalNames()
        {
            Answer("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            Answer("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            Answer("GetOutputParameters");
        }
    }
}
