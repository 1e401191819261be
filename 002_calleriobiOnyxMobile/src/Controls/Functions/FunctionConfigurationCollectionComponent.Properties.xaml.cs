/*
 * Declares the bindable properties of a FlexLayout that shows function entries, and sets its
 * HeightRequest from the item count. Each time a child is added or removed, the height is
 * recalculated. The calculation is skipped when ForceDefaultHeightCalculation is set or
 * FunctionItemSource is null. It also only runs when the source's count differs from the last
 * count recorded in collectionCount.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using PanCardView.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FunctionConfigurationCollectionComponent : FlexLayout
	{
		public static readonly BindableProperty FunctionItemSourceProperty =
			BindableProperty.Create(nameof(FunctionItemSource), typeof(System.Collections.Generic.IEnumerable<FunctionViewModel>), typeof(FunctionConfigurationCollectionComponent));
		
		public static readonly BindableProperty IsBusyTextVisibleProperty =
			BindableProperty.Create(nameof(IsBusyTextVisible), typeof(bool), typeof(FunctionConfigurationCollectionComponent));
        
		/// <summary>
		/// Defaults to true, so execution is allowed until a binding sets it false.
		/// </summary>
		public static readonly BindableProperty IsFunctionExecutionAllowedProperty =
			BindableProperty.Create(nameof(IsFunctionExecutionAllowed), typeof(bool), typeof(FunctionConfigurationCollectionComponent), true);
		
		public static readonly BindableProperty AddFunctionCommandProperty =
			BindableProperty.Create(nameof(AddFunctionCommand), typeof(ICommand), typeof(FunctionConfigurationCollectionComponent));
		
		public static readonly BindableProperty RemoveFunctionCommandProperty =
			BindableProperty.Create(nameof(RemoveFunctionCommand), typeof(ICommand), typeof(FunctionConfigurationCollectionComponent));

		public static readonly BindableProperty EditFunctionCommandProperty =
			BindableProperty.Create(nameof(EditFunctionCommand), typeof(ICommand), typeof(FunctionConfigurationCollectionComponent));
        
		/// <summary>
		/// Defaults to false. When true, RefreshCollectionHeight leaves HeightRequest untouched.
		/// </summary>
		public static readonly BindableProperty ForceDefaultHeightCalculationProperty =
			BindableProperty.Create(nameof(ForceDefaultHeightCalculation), typeof(bool), typeof(FunctionConfigurationCollectionComponent), false);
		
		public System.Collections.Generic.IEnumerable<FunctionViewModel> FunctionItemSource
		{
			get { return (System.Collections.Generic.IEnumerable<FunctionViewModel>)GetValue(FunctionItemSourceProperty); }
			set { SetValue(FunctionItemSourceProperty, value); }
		}
		public bool IsBusyTextVisible
		{
			get { return (bool)GetValue(IsBusyTextVisibleProperty); }
			set { SetValue(IsBusyTextVisibleProperty, value); }
		}
		public bool IsFunctionExecutionAllowed
		{
			get { return (bool)GetValue(IsFunctionExecutionAllowedProperty); }
			set { SetValue(IsFunctionExecutionAllowedProperty, value); }
		}
		public ICommand AddFunctionCommand
		{
			get { return (ICommand)GetValue(AddFunctionCommandProperty); }
			set { SetValue(AddFunctionCommandProperty, value); }
		}
		public ICommand RemoveFunctionCommand
		{
			get { return (ICommand)GetValue(RemoveFunctionCommandProperty); }
			set { SetValue(RemoveFunctionCommandProperty, value); }
		}
		public ICommand EditFunctionCommand
		{
			get { return (ICommand)GetValue(EditFunctionCommandProperty); }
			set { SetValue(EditFunctionCommandProperty, value); }
		}
		public bool ForceDefaultHeightCalculation
		{
			get { return (bool)GetValue(ForceDefaultHeightCalculationProperty); }
			set { SetValue(ForceDefaultHeightCalculationProperty, value); }
		}
		 
		/// <summary>
		/// Last item count used to set HeightRequest. It starts at 0, so an empty source never
		/// causes a height to be set.
		/// </summary>
		private int collectionCount;

		public FunctionConfigurationCollectionComponent()
		{
			InitializeComponent();
			InitializeItemTemplates();
		}

		/// <summary>
		/// Adding or removing children can coincide with a new item count, so both overrides call
		/// RefreshCollectionHeight after the base handling.
		/// </summary>
		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			RefreshCollectionHeight();
		}

		protected override void OnChildRemoved(Element child, int oldLogicalIndex)
		{
			base.OnChildRemoved(child, oldLogicalIndex);
			RefreshCollectionHeight();
		}

		/// <summary>
		/// Compares the current count with collectionCount so that repeated child events for the
		/// same count do nothing. For example, with 3 items the first event sees 0 != 3, stores 3
		/// and sets the height for 3. Later events while the count is still 3 return without
		/// changes.
		/// </summary>
		private void RefreshCollectionHeight()
		{
			if (ForceDefaultHeightCalculation)
			{
				return;
			}

			if (FunctionItemSource == null)
			{
				return;
			}
			// Count() enumerates FunctionItemSource again on each call, so the source should give
			// the same count each time it is enumerated.
			if (collectionCount != FunctionItemSource.Count())
			{
				collectionCount = FunctionItemSource.Count();
				HeightRequest = FunctionCollectionHeightCalculator.CalculateCollectionHeight(FunctionItemSource?.Count() ?? 0);
			}
		}
	}
}
