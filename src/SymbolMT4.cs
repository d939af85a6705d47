/*
 * Per-symbol record of the latest Bid and Ask plus a spread adjustment, named by the symbol passed
 * to the constructor.
 */
namespace SelneLin
{
    // символ сервера с последней котировкой
    public class SymbolMT4
    {
        public string Symbol;
        public double Bid;
        public double Ask;
        public double SpredDiff;

        public SymbolMT4(string var_symbol)
        {
            Symbol = var_symbol;
        }
    }
}
