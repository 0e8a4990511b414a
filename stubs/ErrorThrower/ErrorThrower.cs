// Stand-in for ErrorThrower.exe, the outside error reporter that ZalraRex starts from
// <system dir>\BRILAVIO32\: it prints the lines of Data.txt from its working directory and ends.
using System;

namespace ErrorThrower
{
    static class Program
    {
        static void Main()
        {
            foreach (String Line in System.IO.File.ReadAllLines("Data.txt"))
            {
                Console.WriteLine(Line);
            }
        }
    }
}
