namespace Example
{
    using System;
    using System.Reflection;

    // Does Civil 3D's part: loads the subassembly by name, creates it and calls it.
    internal static class Program
    {
        private static void Main()
        {
            // Passing true makes a missing type throw here instead of returning null.
            Type subassemblyType = Assembly.Load("318aa245302f4b7493a2f556f4bb8ccb").GetType("Subassembly.Graben_verbaut_Bettungstyp_3_variabel_V2021", true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            // The tests expect one output line per call, in this order.
            foreach (string call in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                subassemblyType.GetMethod(call).Invoke(subassembly, null);
            }
        }
    }
}
