// Stand-in for DeltaDNA's Product: what a transaction event gives or takes (real currency in minor units, virtual
// currencies and items), kept as the event parameter's value.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Product
    {
        readonly List<Tuple<string, string, int>> virtualCurrencies = new List<Tuple<string, string, int>>();
        readonly List<Tuple<string, string, int>> items = new List<Tuple<string, string, int>>();
        Tuple<string, int> realCurrency;

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            virtualCurrencies.Add(Tuple.Create(name, type, amount));
            return this;
        }

        public Product AddItem(string name, string type, int amount)
        {
            items.Add(Tuple.Create(name, type, amount));
            return this;
        }

        public Product SetRealCurrency(string type, int amount)
        {
            realCurrency = Tuple.Create(type, amount);
            return this;
        }

        /// <summary>An amount in the currency's minor units (cents; the stand-in takes two decimals for every currency).</summary>
        public static int ConvertCurrency(string code, decimal value)
        {
            // Ignores code; DeltaDNA uses each currency's own decimal places.
            return (int)Math.Round(value * 100m);
        }

        public override string ToString()
        {
            return "Product(" + realCurrency + "; " + string.Join(", ", virtualCurrencies) + "; " + string.Join(", ", items) + ")";
        }
    }
}
