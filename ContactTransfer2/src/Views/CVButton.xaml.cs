/*
 * A reusable button view whose look is set by six bindable properties and whose tap runs a bound
 * command. When the binding context changes, it shows only the XAML layout grid that matches Type.
 * It then picks that layout's background box, label and optional SVG icon, and copies the colors,
 * text and icon into them. On a tap, it passes the tapped button with 1000 to a helper, then runs
 * CommandTapped.
 */
using System;
using System.Windows.Input;
using ContactTransfer2.Helpers.Utils;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class CVButton : ContentView
	{
		public static BindableProperty CommandTappedProperty =
			BindableProperty.Create(nameof(CommandTapped),
				typeof(ICommand),
				typeof(CVButton), null, BindingMode.OneWay);

		public static BindableProperty BGColorProperty =
			BindableProperty.Create(nameof(BGColor),
				typeof(Color),
				typeof(CVButton), null, BindingMode.OneWay);

		public static BindableProperty FGColorProperty =
			BindableProperty.Create(nameof(FGColor),
				typeof(Color),
				typeof(CVButton), null, BindingMode.OneWay);

		public static BindableProperty TextProperty =
			BindableProperty.Create(nameof(Text),
				typeof(string),
				typeof(CVButton), null, BindingMode.OneWay);

		public static BindableProperty TypeProperty =
			BindableProperty.Create(nameof(Type),
				typeof(ButtonType),
				typeof(CVButton), null, BindingMode.OneWay);

		public static BindableProperty IconProperty =
			BindableProperty.Create(nameof(Icon),
				typeof(string),
				typeof(CVButton), null, BindingMode.OneWay);

		public ICommand CommandTapped
		{
			get => (ICommand)GetValue(CommandTappedProperty);
			set => SetValue(CommandTappedProperty, value);
		}

		public Color BGColor
		{
			get => (Color)GetValue(BGColorProperty);
			set => SetValue(BGColorProperty, value);
		}

		public Color FGColor
		{
			get => (Color)GetValue(FGColorProperty);
			set => SetValue(FGColorProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public ButtonType Type
		{
			get => (ButtonType)GetValue(TypeProperty);
			set => SetValue(TypeProperty, value);
		}

		public string Icon
		{
			get => (string)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		public CVButton()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Property values are copied into the visuals only here, since no property has a change
		/// callback. A property changed after the binding context is set stays unseen until the
		/// context changes again.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			BoxView bg = null;
			Label text = null;
			SvgCachedImage icon = null;

			// Each grid is shown and enabled only when it matches Type, so a defined Type leaves
			// exactly one layout visible and enabled.
			gridIconTop.IsVisible = gridIconTop.IsEnabled = Type == ButtonType.IconTop;
			gridIconLeft.IsVisible = gridIconLeft.IsEnabled = Type == ButtonType.IconLeft;
			gridIconRight.IsVisible = gridIconRight.IsEnabled = Type == ButtonType.IcontRight;
			gridIconCenter.IsVisible = gridIconCenter.IsEnabled = Type == ButtonType.IcontCenter;
			gridNoIcon.IsVisible = gridNoIcon.IsEnabled = Type == ButtonType.NoIcon;

			// Each case picks the box, label and icon of the chosen layout. NoIcon leaves icon
			// null so the icon step below is skipped.
			switch (Type)
			{
				case ButtonType.IconTop:
					bg = box1;
					text = text1;
					icon = icon1;
					break;
				case ButtonType.IconLeft:
					bg = box2;
					text = text2;
					icon = icon2;
					break;
				case ButtonType.IcontRight:
					bg = box3;
					text = text3;
					icon = icon3;
					break;
				case ButtonType.IcontCenter:
					bg = box4;
					text = text1;
					icon = icon4;
					break;
				case ButtonType.NoIcon:
					bg = box5;
					text = text5;
					icon = null;
					break;
			}

			bg.BackgroundColor = BGColor;

			text.Text = Text;
			text.TextColor = FGColor;

			if (icon != null)
			{
				icon.Source = ImageSource.FromUri(new Uri($"resource://ContactTransfer2.gfx.{Icon}.svg"));
				// ToHex gives "#AARRGGBB", and Substring(3) drops the "#" and alpha to leave
				// "RRGGBB". For example, opaque white "#FFFFFFFF" becomes "FFFFFF", which is
				// passed to the helper that builds the SVG's replacement map.
				icon.ReplaceStringMap = CVColors.ReplaceMapColorBtnBG(FGColor.ToHex().Substring(3));
			}

		}


		public enum ButtonType
		{
			IconTop,
			IconLeft,
			IcontRight,
			IcontCenter,
			NoIcon
		}



		/// <summary>
		/// A null command is ignored. The command runs only when CanExecute returns true, and both
		/// calls pass a null parameter.
		/// </summary>
		public static void Execute(ICommand command)
		{
			if (command == null)
				return;

			if (command.CanExecute(null))
				command.Execute(null);
		}

		private void btnTap_Clicked(object sender, EventArgs e)
		{
			// The cast assumes this handler is attached only to Button controls.
			ContactTransfer2.Helpers.Utils.Utilities.PreventButtonClickFor((Button)sender, 1000);

			Execute(CommandTapped);

		}
	}
}
