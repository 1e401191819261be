/*
 * Sizes a wrap-style finger list to fit its items by setting its own HeightRequest from the count
 * of the bound finger items. Bindable properties carry the items, the add and remove commands and
 * a flag that turns the sizing off. Each time a child view is added or removed,
 * RefreshCollectionHeight compares the item count with the last count it used. It asks
 * FingerCollectionHeightCalculator for a new height only when that count has changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using PanCardView.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Finger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class FingerComponent : FlexLayout
    {
        /// <summary>
        /// Item count behind the current HeightRequest; it starts at 0, so a source that is empty
        /// on the first child change never sets a height.
        /// </summary>
        private int collectionCount;

        public FingerComponent()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Created with no property-changed callback, so assigning a new source does not resize the
        /// layout by itself; the height follows only when a child is added or removed.
        /// </summary>
        public IEnumerable<Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments.FingerViewModel> FingerItemSource
        {
            get => (IEnumerable<Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments.FingerViewModel>)GetValue(FingerItemSourceProperty);
            set => SetValue(FingerItemSourceProperty, value);
        } 

        public static readonly BindableProperty FingerItemSourceProperty =
            BindableProperty.Create(nameof(FingerItemSource), typeof(IEnumerable<Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments.FingerViewModel>), typeof(FingerComponent), null);

        public ICommand AddFingerCommand
        {
            get => (ICommand)GetValue(AddFingerCommandProperty);
            set => SetValue(AddFingerCommandProperty, value);
        }

        public static readonly BindableProperty AddFingerCommandProperty =
            BindableProperty.Create(nameof(AddFingerCommand), typeof(ICommand), typeof(FingerComponent), null);

        public ICommand RemoveFingerCommand
        {
            get => (ICommand)GetValue(RemoveFingerCommandProperty);
            set => SetValue(RemoveFingerCommandProperty, value);
        }

        public static readonly BindableProperty RemoveFingerCommandProperty =
            BindableProperty.Create(nameof(RemoveFingerCommand), typeof(ICommand), typeof(FingerComponent), null);

        /// <summary>
        /// When true, RefreshCollectionHeight returns at once and HeightRequest keeps whatever
        /// value it already had.
        /// </summary>
        public bool ForceDefaultHeightCalculation
        {
            get => (bool)GetValue(ForceDefaultHeightCalculationProperty);
            set => SetValue(ForceDefaultHeightCalculationProperty, value);
        }

        public static readonly BindableProperty ForceDefaultHeightCalculationProperty =
            BindableProperty.Create(nameof(ForceDefaultHeightCalculation), typeof(bool), typeof(FingerComponent), false);

        /// <summary>
        /// Executed when a child element is added.
        /// </summary>
        /// <param name="child">The element that is added to the children collection.</param>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            // Runs after the base call, so the count is read once the child is part of the layout.
            RefreshCollectionHeight();
        }

        /// <summary>
        /// Executed when a child element is removed.
        /// </summary>
        /// <param name="child">The element that is removed from the children collection.</param>
        /// <param name="oldLogicalIndex">Logical index of the element before it was removed.</param>
        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            base.OnChildRemoved(child, oldLogicalIndex);

            // Runs after the base call, for the same reason as in OnChildAdded.
            RefreshCollectionHeight();
        }

        /// <summary>
        /// Recalculates the full height of the entire collection in the <see cref="FlexLayout"/>. Sets it as the <see cref="FlexLayout.HeightRequest"/>.
        /// </summary>
        private void RefreshCollectionHeight()
        {
            if (ForceDefaultHeightCalculation)
            {
                return;
            }

            // Without a bound source there is no count to size from, so the current height is
            // kept.
            if (FingerItemSource == null)
            {
                // For non-bindable purposes.
                return;
            }

            // For example, with 3 items and collectionCount 0, the count becomes 3 and the height
            // is computed for 3; a later child change while the source still holds 3 items leaves
            // HeightRequest as it is.
            if (collectionCount != FingerItemSource.Count())
            {
                collectionCount = FingerItemSource.Count();
                HeightRequest = FingerCollectionHeightCalculator.CalculateCollectionHeight(FingerItemSource?.Count() ?? 0);
            }
        }
    }
}
