using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as an editable list in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsList : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsList"/> class. The string
        /// arguments name methods or properties of the owner or of the items.
        /// </summary>
        /// <param name="isReorderable">if set to <c>true</c> the items can be reordered.</param>
        /// <param name="isItemEditable">if set to <c>true</c> the items can be edited.</param>
        /// <param name="useNameKey">if set to <c>true</c> items are named by their <see cref="NameKey"/> property.</param>
        /// <param name="showOrder">if set to <c>true</c> the item order is shown.</param>
        /// <param name="legend">The legend.</param>
        /// <param name="selectItemTitle">The title of the item chooser.</param>
        /// <param name="itemsToSelect">The owner method that returns the items to choose from.</param>
        /// <param name="canDeleteItem">The bool item property that tells whether an item can be deleted.</param>
        /// <param name="addItemAction">The owner method called with an added item.</param>
        /// <param name="removeItemAction">The owner method called with a removed item.</param>
        /// <param name="updateItemAction">The owner method called with an updated item.</param>
        /// <param name="selectionChangedItemAction">The owner method called with the selected item.</param>
        public RenderPropertyAsList(
            bool isReorderable,
            bool isItemEditable,
            bool useNameKey,
            bool showOrder,
            string legend = null,
            string selectItemTitle = null,
            string itemsToSelect = null,
            string canDeleteItem = null,
            string addItemAction = null,
            string removeItemAction = null,
            string updateItemAction = null,
            string selectionChangedItemAction = null)
        {
            this.IsReorderable = isReorderable;
            this.IsItemEditable = isItemEditable;
            this.UseNameKey = useNameKey;
            this.ShowOrder = showOrder;
            this.Legend = legend;
            this.SelectItemTitle = selectItemTitle;
            this.ItemsToSelect = itemsToSelect;
            this.CanDeleteItem = canDeleteItem;
            this.AddItemAction = addItemAction;
            this.RemoveItemAction = removeItemAction;
            this.UpdateItemAction = updateItemAction;
            this.SelectionChangedItemAction = selectionChangedItemAction;
        }

        /// <summary>
        /// Gets a value indicating whether the items can be reordered.
        /// </summary>
        public bool IsReorderable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the items can be edited.
        /// </summary>
        public bool IsItemEditable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether items are named by their <see cref="NameKey"/> property.
        /// </summary>
        public bool UseNameKey { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the item order is shown.
        /// </summary>
        public bool ShowOrder { get; private set; }

        /// <summary>
        /// Gets or sets the legend.
        /// </summary>
        public string Legend { get; set; }

        /// <summary>
        /// Gets or sets the title of the item chooser.
        /// </summary>
        public string SelectItemTitle { get; set; }

        /// <summary>
        /// Gets or sets the owner method that returns the items to choose from.
        /// </summary>
        public string ItemsToSelect { get; set; }

        /// <summary>
        /// Gets or sets the bool item property that tells whether an item can be deleted.
        /// </summary>
        public string CanDeleteItem { get; set; }

        /// <summary>
        /// Gets or sets the owner method called with an added item.
        /// </summary>
        public string AddItemAction { get; set; }

        /// <summary>
        /// Gets or sets the owner method called with a removed item.
        /// </summary>
        public string RemoveItemAction { get; set; }

        /// <summary>
        /// Gets or sets the owner method called with an updated item.
        /// </summary>
        public string UpdateItemAction { get; set; }

        /// <summary>
        /// Gets or sets the owner method called with the selected item.
        /// </summary>
        public string SelectionChangedItemAction { get; set; }
    }
}
