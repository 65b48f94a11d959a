/*
 * Models a trading account and exposes AccountProperties, which joins every entry of
 * accountPropertyName into one string.
 */
using DordeRo.Domain.Brokers.Oanda.Responses;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class Account
    {
        public int id { get; set; }
        public string name { get; set; }
        public string homecurr { get; set; }
        public double marginRate { get; set; }
        public List<string> accountPropertyName;
        public string AccountProperties { get
            {
                string stret = "";
                // Entries are appended with no separator, so ["A","B"] yields "AB"; a null list
                // makes this foreach throw NullReferenceException.
                foreach(string str in accountPropertyName)
                {
                    stret += str;
                }
                return stret;
            }
        }

    }
}
