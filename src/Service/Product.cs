/*
 * Plain data classes: a product and each of its colours carry an ID, a code and a PictureID, and a
 * product keeps its colours in a list.
 */
using System;
using System.Collections.Generic;

namespace ValreVio.Service
{
    public class Product
    {
        public Guid ID { get; set; }
        public string Code { get; set; }
        public Guid PictureID { get; set; }
        public List<ProductColor> ProductColor { get; set; }
    }

    public class ProductColor
    {
        public Guid ID { get; set; }
        public string Code { get; set; }
        public Guid PictureID { get; set; }
    }
}
