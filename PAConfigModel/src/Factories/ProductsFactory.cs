/*
 * Maps a product name to its IProduct handler. A name containing the 1670 analog amplifier text
 * gets a new Product_tkis_1670; any other name, including null, gets null.
 */
using System;
using PAConfigModel.Helpers;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using PAConfigModel.Product;

namespace PAConfigModel.Factories
{
    public static class ProductsFactory
    {
        public static IProduct GetProduct(string name)
        {
            // FAP product groups
            if (name != null && name.Contains("1670 Analog Amplifier (TKIS-2)"))
            {
                return new Product_tkis_1670();
            }

            return null;
        }
    }
}
