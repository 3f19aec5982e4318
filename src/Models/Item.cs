/*
 * Plain data model for a listed item, with a static counter that Create uses to hand out
 * increasing local ids.
 */
using System;

namespace Barter.Models
{
    public class Item
    {
        /// <summary>
        /// Shared by every item. Create reads it and then increments it, so the first created item
        /// gets 1 and the next gets 2.
        /// </summary>
        public static int itemIdCount = 1;

        public Item()
        {
        }

        /// <summary>
        /// Field-by-field copy. Image is an array, so the copy and the source share the same byte
        /// array.
        /// </summary>
        public Item(Item item)
        {
            CreationDate = item.CreationDate;
            Description = item.Description;
            Id = item.Id;
            Price = item.Price;
            Title = item.Title;
            Url = item.Url;
            Image = item.Image;
        }

        /// <summary>
        /// Leaves Id at 0. Only Create assigns an id from the counter.
        /// </summary>
        public Item(string title, string description, double price, string url, DateTime creationDate)
        {
            Title = title;
            Description = description;
            Price = price;
            Url = url;
            CreationDate = creationDate;
        }

        public static Item Create(string title, string description, double price, string url, DateTime creationDate)
        {
            Item item = new Item(title, description, price, url, creationDate)
            {
                Id = itemIdCount
            };

            itemIdCount += 1;

            return item;
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }
        public string Url { get; set; }
        public DateTime CreationDate { get; set; }
        public byte[] Image { get; set; }
    }
}
