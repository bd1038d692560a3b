// Stands in for the vendor formula engine (DradaRen.AlgoStars.ByQuavevia.FormulaTool): combines two values by "A + B", "A - B", "A * B" or "A / B"; it holds nothing to release.
using System;

namespace DradaRen.AlgoStars.ByQuavevia
{
    public class FormulaTool : IDisposable
    {
        public double Calculate(string engine, string formula, double A, double B) => formula.Replace(" ", "") switch
        {
            "A+B" => A + B,
            "A-B" => A - B,
            "A*B" => A * B,
            "A/B" => A / B,
            _ => throw new ArgumentException(formula)
        };

        public void Dispose()
        {
        }
    }
}
