/*
 * Holds one bar of price data: open, high, low, close, the previous close and the bar's time.
 */
using System;
using System.Windows;

namespace K8S.Model.DataModel
{
    public class StockModel
    {
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double LastClose { get; set; }

        public DateTime Date { get; set; }
    }
}
