/*
 * A node of a matching tree for printed text. Each item holds the source text, an extracted value,
 * a weight and the index of the pattern that produced it. Child value items can be added to it,
 * and View logs the item and its children recursively.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace PrintProcessor.Document
{
    internal class TextItem
    {
        public int Weight;
        public PrintedText Text;
        public String Value;
        /// <summary>
        /// Defaults to -1 when the item was not built through the constructor.
        /// </summary>
        public int RegExIdx = -1;
        /// <summary>
        /// Stays null until the first AddValueItem call.
        /// </summary>
        public List<TextItem> ValueItems;

        public TextItem(PrintedText text, string value, int regExIdx)
        {
            Text = text;
            Value = value;
            RegExIdx = regExIdx;
        }

        public void AddValueItem(TextItem item)
        {
            if (ValueItems == null)
            {
                ValueItems = new List<TextItem>();
            }
            ValueItems.Add(item);
        }

        public void View(ILog logger)
        {
            logger.Info("TextItem: text = [" + Text.text + "] page = " + Text.pageNo + " value = [" + Value + "] weight=" + Weight + " idx=" + RegExIdx);

            if (ValueItems != null)
            {
                logger.Info("Values:");
                foreach (var item in ValueItems)
                {
                    item.View(logger);
                }
            }
        }
    }
}
