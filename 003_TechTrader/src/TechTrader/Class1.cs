using System;

namespace TechTrader
{
    public class Class1 : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
