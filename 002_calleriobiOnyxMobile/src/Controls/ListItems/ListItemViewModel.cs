/*
 * A bindable model for one list row, holding layout, text, state, image and style values for a
 * view to bind. Every public setter goes through Prism's SetProperty, so bound views are notified
 * of changes. Each of the four image properties is computed on read. It either turns its key into
 * a file name through AssetLocalizerExtension.ParseAssetName or looks the key up as an ImageSource
 * in the application resources. Style looks up StyleKey the same way and, as a side effect of
 * being read, copies Margin, Padding and Opacity from the style and its BasedOn chain into this
 * model. The *FromAssets flags raise no change for their image property, so set a flag before its
 * key.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Chips;
using callerio.biOnyx.Mobile.Views.Device.Details;
using callerio.biOnyx.Mobile.XamlExtensions;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
	public class ListItemViewModel : BindableBase
	{
		private Type type;
		private string header;
		private string subText;
		private string inputType;
		private string placeholder;
		private ImageShape imageShape;

		private bool overrideStyle;
		private bool isVisible;
		private bool isEnabled;
		private bool isSelected;
		private bool isToggled;
		private bool isLocalMode;
		private bool isComfortMode;
		private bool isImageFromAssets;
		private bool isChipImageFromAssets;
		private bool isBadgeImageFromAssets;
		private bool isNavigationImageFromAssets;
		private bool hasUserRoleChip;
		private bool hasComfortModeChip;
		private bool hasBleConnectedChip;
		private bool hasIconChip;
		private bool hasDeviceBadge;
		private bool hasSubText;

		private double heightRequest;
		private double widthRequest;
		private double opacity;
		private double maxLines;
		/// <summary>
		/// Backs Value. Inside a setter the name value means the implicit parameter, so a field
		/// with that name would be hidden there.
		/// </summary>
		private double val;
		private double sliderStep;

		private Thickness margin;
		private Thickness innerMargin;
		private Thickness padding;
		private Thickness innerPadding;

		private LayoutOptions horizontalOptions;
		private LayoutOptions verticalOptions;
		private LineBreakMode lineBreakMode;

		private ICommand command;
		private object commandParameter;

		private int? accessPropertyCount;

		private AlexaComponentViewModel alexaComponent;
		private UserRole userRole;

		private string imageKey;
		private string chipImageKey;
		private string badgeImageKey;
		private string navigationImageKey;
		private string styleKey;

		private double buttonImageSize;
		private double buttonHeightRequest;
		private double buttonWidthRequest;
		private float cornerRadius;

		public Type Type { get => type; set => SetProperty(ref type, value); }
		public string Header { get => header; set => SetProperty(ref header, value); }
		public string SubText { get => subText; set => SetProperty(ref subText, value); }
		public string InputType { get => inputType; set => SetProperty(ref inputType, value); }
		public string Placeholder { get => placeholder; set => SetProperty(ref placeholder, value); }
		public ImageShape ImageShape { get => imageShape; set => SetProperty(ref imageShape, value); }

		public bool OverrideStyle { get => overrideStyle; set => SetProperty(ref overrideStyle, value); }
		public bool IsVisible { get => isVisible; set => SetProperty(ref isVisible, value); }
		public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }
		public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
		public bool IsToggled { get => isToggled; set => SetProperty(ref isToggled, value); }
		public bool IsLocalMode { get => isLocalMode; set => SetProperty(ref isLocalMode, value); }
		public bool IsComfortMode { get => isComfortMode; set => SetProperty(ref isComfortMode, value); }

		public bool IsImageFromAssets { get => isImageFromAssets; set => SetProperty(ref isImageFromAssets, value); }
		public bool IsChipImageFromAssets { get => isChipImageFromAssets; set => SetProperty(ref isChipImageFromAssets, value); }
		public bool IsBadgeImageFromAssets { get => isBadgeImageFromAssets; set => SetProperty(ref isBadgeImageFromAssets, value); }
		public bool IsNavigationImageFromAssets { get => isNavigationImageFromAssets; set => SetProperty(ref isNavigationImageFromAssets, value); }

		public bool HasUserRoleChip { get => hasUserRoleChip; set => SetProperty(ref hasUserRoleChip, value); }
		public bool HasComfortModeChip { get => hasComfortModeChip; set => SetProperty(ref hasComfortModeChip, value); }
		public bool HasBleConnectedChip { get => hasBleConnectedChip; set => SetProperty(ref hasBleConnectedChip, value); }
		public bool HasIconChip { get => hasIconChip; set => SetProperty(ref hasIconChip, value); }
		public bool HasDeviceBadge { get => hasDeviceBadge; set => SetProperty(ref hasDeviceBadge, value); }
		public bool HasSubText { get => hasSubText; set => SetProperty(ref hasSubText, value); }

		public double HeightRequest { get => heightRequest; set => SetProperty(ref heightRequest, value); }
		public double WidthRequest { get => widthRequest; set => SetProperty(ref widthRequest, value); }
		public double Opacity { get => opacity; set => SetProperty(ref opacity, value); }
		public double MaxLines { get => maxLines; set => SetProperty(ref maxLines, value); }
		public double Value { get => val; set => SetProperty(ref val, value); }
		public double SliderStep { get => sliderStep; set => SetProperty(ref sliderStep, value); }

		public Thickness Margin { get => margin; set => SetProperty(ref margin, value); }
		public Thickness InnerMargin { get => innerMargin; set => SetProperty(ref innerMargin, value); }
		public Thickness Padding { get => padding; set => SetProperty(ref padding, value); }
		public Thickness InnerPadding { get => innerPadding; set => SetProperty(ref innerPadding, value); }

		public LayoutOptions HorizontalOptions { get => horizontalOptions; set => SetProperty(ref horizontalOptions, value); }
		public LayoutOptions VerticalOptions { get => verticalOptions; set => SetProperty(ref verticalOptions, value); }
		public LineBreakMode LineBreakMode { get => lineBreakMode; set => SetProperty(ref lineBreakMode, value); }
		public ICommand Command { get => command; set => SetProperty(ref command, value); }
		public object CommandParameter { get => commandParameter; set => SetProperty(ref commandParameter, value); }

		public int? AccessPropertyCount { get => accessPropertyCount; set => SetProperty(ref accessPropertyCount, value); }
		public AlexaComponentViewModel AlexaComponent { get => alexaComponent; set => SetProperty(ref alexaComponent, value); }

		public double ButtonImageSize { get => buttonImageSize; set => SetProperty(ref buttonImageSize, value); }
		public double ButtonHeightRequest { get => buttonHeightRequest; set => SetProperty(ref buttonHeightRequest, value); }
		public double ButtonWidthRequest { get => buttonWidthRequest; set => SetProperty(ref buttonWidthRequest, value); }
		public float CornerRadius { get => cornerRadius; set => SetProperty(ref cornerRadius, value); }
		public UserRole UserRole { get => userRole; set => SetProperty(ref userRole, value); }

		/// <summary>
		/// These key setters raise a change for the derived property even when SetProperty found
		/// the value unchanged, so a view re-reads it each time the key is assigned.
		/// </summary>
		public string ImageKey { get => imageKey; set { SetProperty(ref imageKey, value); RaisePropertyChanged(nameof(ImageSource)); } }
		public string ChipImageKey { get => chipImageKey; set { SetProperty(ref chipImageKey, value); RaisePropertyChanged(nameof(ChipImageSource)); } }
		public string BadgeImageKey { get => badgeImageKey; set { SetProperty(ref badgeImageKey, value); RaisePropertyChanged(nameof(BadgeImageSource)); } }
		public string NavigationImageKey { get => navigationImageKey; set { SetProperty(ref navigationImageKey, value); RaisePropertyChanged(nameof(NavigationImageSource)); } }
		/// <summary>
		/// Raising Style makes a bound view read the Style getter, which may overwrite Margin,
		/// Padding and Opacity.
		/// </summary>
		public string StyleKey { get => styleKey; set { SetProperty(ref styleKey, value); RaisePropertyChanged(nameof(Style)); } }

		/// <summary>
		/// Recomputed on every read, with no caching. In asset mode each read creates a new file
		/// source.
		/// </summary>
		public ImageSource ImageSource
		{
			get
			{
				// The flag decides the lookup path. Changing it alone does not refresh a bound
				// ImageSource until ImageKey is set again.
				if (IsImageFromAssets)
				{
					return ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName(ImageKey));
				}
				// Returns null when the key is null or empty, when it is missing from
				// Application.Current.Resources, or when the entry is not an ImageSource, such as
				// a Color stored under that key.
				var tempImageSource = string.IsNullOrEmpty(ImageKey) ? null : Application.Current.Resources.TryGetValue(ImageKey, out var resourceValue) ? resourceValue as ImageSource : null;
				return tempImageSource as ImageSource;
			}
		}

		/// <summary>
		/// Same two-path lookup as ImageSource, using ChipImageKey and IsChipImageFromAssets.
		/// </summary>
		public ImageSource ChipImageSource
		{
			get
			{
				if (IsChipImageFromAssets)
				{
					return ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName(ChipImageKey));
				}
				var tempImageSource = string.IsNullOrEmpty(ChipImageKey) ? null : Application.Current.Resources.TryGetValue(ChipImageKey, out var resourceValue) ? resourceValue as ImageSource : null;
				return tempImageSource as ImageSource;
			}
		}

		/// <summary>
		/// Same two-path lookup as ImageSource, using BadgeImageKey and IsBadgeImageFromAssets.
		/// </summary>
		public ImageSource BadgeImageSource
		{
			get
			{
				if (IsBadgeImageFromAssets)
				{
					return ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName(BadgeImageKey));
				}
				var tempImageSource = string.IsNullOrEmpty(BadgeImageKey) ? null : Application.Current.Resources.TryGetValue(BadgeImageKey, out var resourceValue) ? resourceValue as ImageSource : null;
				return tempImageSource as ImageSource;
			}
		}

		/// <summary>
		/// Same two-path lookup as ImageSource, using NavigationImageKey and
		/// IsNavigationImageFromAssets.
		/// </summary>
		public ImageSource NavigationImageSource
		{
			get
			{
				if (IsNavigationImageFromAssets)
				{
					return ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName(NavigationImageKey));
				}
				var tempImageSource = string.IsNullOrEmpty(NavigationImageKey) ? null : Application.Current.Resources.TryGetValue(NavigationImageKey, out var resourceValue) ? resourceValue as ImageSource : null;
				return tempImageSource as ImageSource;
			}
		}

		/// <summary>
		/// Reading this getter changes state: each read can assign Margin, Padding and Opacity and
		/// raise their change notifications.
		/// </summary>
		public Style Style
		{
			get
			{
				// Resource lookup like the image properties. An entry that is not a Style yields
				// null.
				var tempStyle = string.IsNullOrEmpty(StyleKey) ? null : Application.Current.Resources.TryGetValue(StyleKey, out var resourceValue) ? resourceValue as Style : null;
				// With OverrideStyle true, null is returned even when the style exists, and the
				// model's own Margin, Padding and Opacity are left untouched.
				if (tempStyle != null && !OverrideStyle)
				{
					var baseStyle = tempStyle as Style;
					var baseStyleSetters = baseStyle.Setters;
					// The most derived style that sets a property decides its value.
					var appliedProperties = new HashSet<string>();
					// Walks from the style named by StyleKey up through each BasedOn parent until
					// a style has no parent.
					do
					{
						// Only these three properties are copied into the model. Any other setter
						// is left for the returned Style to apply.
						foreach (var styleSetter in baseStyleSetters.Where(s => s.Property.PropertyName == "Margin" || s.Property.PropertyName == "Padding" || s.Property.PropertyName == "Opacity"))
						{
							// Add returns false when a more derived style already supplied this
							// property. Example: derived Margin 4, base Margin 8 and base Opacity
							// 0.5 give Margin 4 and Opacity 0.5, with Padding kept as it was.
							if (!appliedProperties.Add(styleSetter.Property.PropertyName))
							{
								continue;
							}
							// nameof(Margin) is the string "Margin", so the cases match the filter
							// above.
							switch (styleSetter.Property.PropertyName)
							{
								case nameof(Margin):
									// The cast assumes the setter holds a Thickness. Any other
									// type throws InvalidCastException.
									this.Margin = (Thickness)styleSetter.Value;
									break;

								case nameof(Padding):
									this.Padding = (Thickness)styleSetter.Value;
									break;

								case nameof(Opacity):
									// Unboxing needs a boxed double exactly. A boxed int of 1
									// would throw rather than convert.
									this.Opacity = (double)styleSetter.Value;
									break;
							}
						}
						// A null parent ends the loop. The null Setters is never read, because the
						// loop condition is tested first.
						baseStyle = baseStyle.BasedOn;
						baseStyleSetters = baseStyle?.Setters;
					} while (baseStyle != null);
					// Returns the most derived style, not the last parent visited.
					var returnStyle = tempStyle;
					return returnStyle;
				}
				return null;
			}
		}

		/// <summary>
		/// One shared default used for both HorizontalOptions and VerticalOptions.
		/// </summary>
		private static LayoutOptions defaultLayoutOption = LayoutOptions.FillAndExpand;

		/// <summary>
		/// Properties not set here keep their type defaults, for example HeightRequest, Value and
		/// SliderStep start at 0 and Command is null.
		/// </summary>
		public ListItemViewModel()
		{
			HasUserRoleChip = false;
			HasComfortModeChip = false;
			UserRole = UserRole.None;
			ImageShape = ImageShape.Unmodified;
			// Text is capped at two lines unless changed.
			MaxLines = 2;
			IsToggled = false;
			IsVisible = true;
			IsEnabled = true;
			// Without this, Opacity would start at 0.
			Opacity = 1;
			Margin = new Thickness(0);
			Padding = new Thickness(0);
			InnerMargin = new Thickness(0);
			// Thickness(left, top, right, bottom): 8 on the left, 20 on the right, none above or
			// below.
			InnerPadding = new Thickness(8, 0, 20, 0);
			// Both axes fill and expand by default.
			HorizontalOptions = defaultLayoutOption;
			VerticalOptions = defaultLayoutOption;
			LineBreakMode = LineBreakMode.WordWrap;
		}
	}
}
