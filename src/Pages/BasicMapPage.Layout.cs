/*
 * Builds the map page's layout in code: a full-screen map under a 13-row grid, overlaid with
 * shadow-wrapped buttons and pin-type image buttons, each wired to a page handler. Several
 * overlays share row 11 and start hidden.
 */
using Xamarin.Forms;
namespace BuckShot
{
    public partial class BasicMapPage : ContentPage
    {
        private Xamarin.Forms.GoogleMaps.Map map;
        /// <summary>
        /// Each Shadows wraps its same-named button as content, so grid position and visibility are
        /// set on the shadow.
        /// </summary>
        private Sharpnado.Shades.Shadows btnNavigationModeShadow, btnShotModeShadow, btnPlaceShotShadow, btnEndCalibrationShadow, btnPlusShadow,
            btnMinusShadow, btnDeletePinShadow, btnViewAllShadow, btnPlaceTargetShadow, btnLinkLineShadow;
        private Button btnNavigationMode, btnShotMode, btnPlaceShot, btnEndCalibration, btnPlus, btnMinus, btnDeletePin, btnViewAll,
            btnPlaceTarget, btnLinkLine;
        private ImageButton btnMenu, btnWaterPin, btnCarPin, btnCampPin, btnAnimalPin, btnKillPin, btnPinTypes;
        private BoxView BoxPinSelector;

        /// <summary>
        /// The map spans all 13 rows, so the other controls sit on top of it.
        /// </summary>
        private void InitializeComponent()
        {
            map = new Xamarin.Forms.GoogleMaps.Map();
            btnNavigationModeShadow = new Sharpnado.Shades.Shadows();
            btnNavigationMode = new Button();
            btnShotModeShadow = new Sharpnado.Shades.Shadows();
            btnShotMode = new Button();
            btnMenu = new ImageButton();
            btnPlaceShotShadow = new Sharpnado.Shades.Shadows();
            btnPlaceShot = new Button();
            btnEndCalibrationShadow = new Sharpnado.Shades.Shadows();
            btnEndCalibration = new Button();
            btnPlusShadow = new Sharpnado.Shades.Shadows();
            btnPlus = new Button();
            btnMinusShadow = new Sharpnado.Shades.Shadows();
            btnMinus = new Button();
            btnDeletePinShadow = new Sharpnado.Shades.Shadows();
            btnDeletePin = new Button();
            btnViewAllShadow = new Sharpnado.Shades.Shadows();
            btnViewAll = new Button();
            btnPlaceTargetShadow = new Sharpnado.Shades.Shadows();
            btnPlaceTarget = new Button();
            BoxPinSelector = new BoxView();
            btnWaterPin = new ImageButton();
            btnCarPin = new ImageButton();
            btnCampPin = new ImageButton();
            btnAnimalPin = new ImageButton();
            btnKillPin = new ImageButton();
            btnPinTypes = new ImageButton();
            btnLinkLineShadow = new Sharpnado.Shades.Shadows();
            btnLinkLine = new Button();

            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            this.SetValue(NavigationPage.HasNavigationBarProperty, false);
            this.BackgroundColor = Color.Silver;

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };



            RowDefinition rd1 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd1);
            RowDefinition rd2 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd2);
            RowDefinition rd3 = new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd3);
            RowDefinition rd4 = new RowDefinition { Height = new GridLength(4.75, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd4);
            RowDefinition rd5 = new RowDefinition { Height = new GridLength(1.33, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd5);
            RowDefinition rd6 = new RowDefinition { Height = new GridLength(1.33, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd6);
            RowDefinition rd7 = new RowDefinition { Height = new GridLength(1.33, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd7);
            RowDefinition rd8 = new RowDefinition { Height = new GridLength(1.33, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd8);
            RowDefinition rd9 = new RowDefinition { Height = new GridLength(1.33, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd9);
            RowDefinition rd10 = new RowDefinition { Height = new GridLength(1.33, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd10);
            RowDefinition rd11 = new RowDefinition { Height = new GridLength(2, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd11);
            RowDefinition rd12 = new RowDefinition { Height = new GridLength(2, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd12);
            RowDefinition rd13 = new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) };
            grid.RowDefinitions.Add(rd13);

            map.SetValue(Grid.RowProperty, 0);
            map.SetValue(Grid.ColumnSpanProperty, 6);
            map.SetValue(Grid.RowSpanProperty, 13);
            map.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            map.SetValue(Xamarin.Forms.GoogleMaps.Map.MyLocationEnabledProperty, true);
            grid.Children.Add(map);

            btnNavigationModeShadow.SetValue(Grid.ColumnProperty, 1);
            btnNavigationModeShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnNavigationModeShadow.SetValue(Grid.RowProperty, 0);
            btnNavigationModeShadow.SetValue(Grid.RowSpanProperty, 2);
            btnNavigationModeShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnNavigationModeShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnNavigationMode.SetValue(Button.TextProperty, "Navigation Mode");
            btnNavigationMode.Clicked += this.navMode;
            btnNavigationMode.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnNavigationMode.SetValue(Button.TextColorProperty, Color.Black);
            btnNavigationMode.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnNavigationMode.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            btnNavigationMode.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("12"));
            btnNavigationMode.SetValue(Button.BorderWidthProperty, 0.0);
            btnNavigationMode.SetValue(Button.BorderColorProperty, Color.Silver);
            btnNavigationMode.SetValue(Button.CornerRadiusProperty, 10);
            btnNavigationModeShadow.SetValue(ContentView.ContentProperty, btnNavigationMode);


            grid.Children.Add(btnNavigationModeShadow);



            btnShotModeShadow.SetValue(Grid.ColumnProperty, 3);
            btnShotModeShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnShotModeShadow.SetValue(Grid.RowProperty, 0);
            btnShotModeShadow.SetValue(Grid.RowSpanProperty, 2);
            btnShotModeShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnShotModeShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));
            btnShotMode.SetValue(Button.TextProperty, "Shot Mode");
            btnShotMode.Clicked += this.shotMode;
            btnShotMode.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnShotMode.SetValue(Button.TextColorProperty, Color.Black);
            btnShotMode.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnShotMode.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            btnShotMode.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("12"));
            btnShotMode.SetValue(Button.BorderWidthProperty, 0.0);
            btnShotMode.SetValue(Button.BorderColorProperty, Color.Silver);
            btnShotMode.SetValue(Button.CornerRadiusProperty, 10);
            btnShotModeShadow.SetValue(ContentView.ContentProperty, btnShotMode);
            grid.Children.Add(btnShotModeShadow);


            btnMenu.Clicked += this.menuClicked;
            btnMenu.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
            btnMenu.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("true"));
            btnMenu.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            btnMenu.SetValue(Grid.RowProperty, 2);
            btnMenu.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 10));
            btnMenu.SetValue(Grid.ColumnProperty, 0);
            btnMenu.SetValue(Grid.ColumnSpanProperty, 2);
            btnMenu.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
            btnMenu.SetValue(Xamarin.Forms.ImageButton.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("Menu.png"));
            btnMenu.SetValue(Xamarin.Forms.ImageButton.PaddingProperty, new Thickness(10, 0, 0, 0));
            grid.Children.Add(btnMenu);

            btnPlaceShotShadow.SetValue(Grid.ColumnProperty, 2);
            btnPlaceShotShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnPlaceShotShadow.SetValue(Grid.RowProperty, 11);
            btnPlaceShotShadow.SetValue(Grid.RowSpanProperty, 1);
            btnPlaceShotShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnPlaceShotShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnPlaceShot.SetValue(Button.TextProperty, "Place Shot");
            btnPlaceShot.Clicked += this.placeShot;
            btnPlaceShot.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnPlaceShot.SetValue(Button.TextColorProperty, Color.Black);
            btnPlaceShot.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnPlaceShot.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnPlaceShot.SetValue(Button.BorderWidthProperty, 0.0);
            btnPlaceShot.SetValue(Button.BorderColorProperty, Color.Silver);
            btnPlaceShot.SetValue(Button.CornerRadiusProperty, 10);
            btnPlaceShotShadow.SetValue(ContentView.ContentProperty, btnPlaceShot);

            grid.Children.Add(btnPlaceShotShadow);



            btnEndCalibrationShadow.SetValue(Grid.ColumnProperty, 2);
            btnEndCalibrationShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnEndCalibrationShadow.SetValue(Grid.RowProperty, 11);
            btnEndCalibrationShadow.SetValue(Grid.RowSpanProperty, 1);
            btnEndCalibrationShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnEndCalibrationShadow.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnEndCalibrationShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnEndCalibration.SetValue(Button.TextProperty, "Calibrate");
            btnEndCalibration.Clicked += this.endFineCalibration;
            btnEndCalibration.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnEndCalibration.SetValue(Button.TextColorProperty, Color.Black);
            btnEndCalibration.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnEndCalibration.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnEndCalibration.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnEndCalibration.SetValue(Button.BorderWidthProperty, 0.0);
            btnEndCalibration.SetValue(Button.BorderColorProperty, Color.Silver);
            btnEndCalibration.SetValue(Button.CornerRadiusProperty, 10);
            btnEndCalibrationShadow.SetValue(ContentView.ContentProperty, btnEndCalibration);
            grid.Children.Add(btnEndCalibrationShadow);

            btnPlusShadow.SetValue(Grid.ColumnProperty, 5);
            btnPlusShadow.SetValue(Grid.ColumnSpanProperty, 1);
            btnPlusShadow.SetValue(Grid.RowProperty, 10);
            btnPlusShadow.SetValue(Grid.RowSpanProperty, 1);
            btnPlusShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnPlusShadow.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("False"));
            btnPlusShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnPlus.SetValue(Button.TextProperty, "+");
            btnPlus.Clicked += this.increaseDeclination;
            btnPlus.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnPlus.SetValue(Button.TextColorProperty, Color.Black);
            btnPlus.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnPlus.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            btnPlus.SetValue(View.MarginProperty, new Thickness(0, 0, 10, 0));
            btnPlus.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnPlus.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("False"));
            btnPlus.SetValue(Button.BorderWidthProperty, 0.0);
            btnPlus.SetValue(Button.BorderColorProperty, Color.Silver);
            btnPlus.SetValue(Button.CornerRadiusProperty, 10);
            btnPlusShadow.SetValue(ContentView.ContentProperty, btnPlus);
            grid.Children.Add(btnPlusShadow);

            btnMinusShadow.SetValue(Grid.ColumnProperty, 5);
            btnMinusShadow.SetValue(Grid.ColumnSpanProperty, 1);
            btnMinusShadow.SetValue(Grid.RowProperty, 11);
            btnMinusShadow.SetValue(Grid.RowSpanProperty, 1);
            btnMinusShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnMinusShadow.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("False"));
            btnMinusShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnMinus.SetValue(Button.TextProperty, "-");
            btnMinus.Clicked += this.decreaseDeclination;
            btnMinus.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnMinus.SetValue(Button.TextColorProperty, Color.Black);
            btnMinus.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnMinus.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            btnMinus.SetValue(View.MarginProperty, new Thickness(0, 0, 10, 0));
            btnMinus.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnMinus.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("False"));
            btnMinus.SetValue(Button.BorderWidthProperty, 0.0);
            btnMinus.SetValue(Button.BorderColorProperty, Color.Silver);
            btnMinus.SetValue(Button.CornerRadiusProperty, 10);
            btnMinusShadow.SetValue(ContentView.ContentProperty, btnMinus);
            grid.Children.Add(btnMinusShadow);


            btnDeletePinShadow.SetValue(Grid.ColumnProperty, 1);
            btnDeletePinShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnDeletePinShadow.SetValue(Grid.RowProperty, 11);
            btnDeletePinShadow.SetValue(Grid.RowSpanProperty, 1);
            btnDeletePinShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnDeletePinShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnDeletePin.SetValue(Button.TextProperty, "Delete Pin");
            btnDeletePin.Clicked += this.deletePin;
            btnDeletePin.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnDeletePin.SetValue(Button.TextColorProperty, Color.Black);
            btnDeletePin.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnDeletePin.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnDeletePin.SetValue(Button.BorderWidthProperty, 0.0);
            btnDeletePin.SetValue(Button.BorderColorProperty, Color.Silver);
            btnDeletePin.SetValue(Button.CornerRadiusProperty, 10);
            btnDeletePinShadow.SetValue(ContentView.ContentProperty, btnDeletePin);

            grid.Children.Add(btnDeletePinShadow);



            btnViewAllShadow.SetValue(Grid.ColumnProperty, 1);
            btnViewAllShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnViewAllShadow.SetValue(Grid.RowProperty, 11);
            btnViewAllShadow.SetValue(Grid.RowSpanProperty, 1);
            btnViewAllShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnViewAllShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnViewAll.SetValue(Button.TextProperty, "View All");
            btnViewAll.Clicked += this.viewAll;
            btnViewAll.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnViewAll.SetValue(Button.TextColorProperty, Color.Black);
            btnViewAll.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnViewAll.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnViewAll.SetValue(Button.BorderWidthProperty, 1.0);
            btnViewAll.SetValue(Button.BorderColorProperty, Color.Silver);
            btnViewAll.SetValue(Button.CornerRadiusProperty, 10);
            btnViewAllShadow.SetValue(ContentView.ContentProperty, btnViewAll);
            grid.Children.Add(btnViewAllShadow);


            btnPlaceTargetShadow.SetValue(Grid.ColumnProperty, 3);
            btnPlaceTargetShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnPlaceTargetShadow.SetValue(Grid.RowProperty, 11);
            btnPlaceTargetShadow.SetValue(Grid.RowSpanProperty, 1);
            btnPlaceTargetShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnPlaceTargetShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnPlaceTarget.SetValue(Button.TextProperty, "Drop Kill Pin");
            btnPlaceTarget.Clicked += this.placeTarget;
            btnPlaceTarget.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnPlaceTarget.SetValue(Button.TextColorProperty, Color.Black);
            btnPlaceTarget.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnPlaceTarget.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnPlaceTarget.SetValue(Button.BorderWidthProperty, 0.0);
            btnPlaceTarget.SetValue(Button.BorderColorProperty, Color.Silver);
            btnPlaceTarget.SetValue(Button.CornerRadiusProperty, 10);
            btnPlaceTargetShadow.SetValue(ContentView.ContentProperty, btnPlaceTarget);
            grid.Children.Add(btnPlaceTargetShadow);
            BoxPinSelector.SetValue(Grid.ColumnProperty, 4);
            BoxPinSelector.SetValue(Grid.ColumnSpanProperty, 2);
            BoxPinSelector.SetValue(Grid.RowProperty, 4);
            BoxPinSelector.SetValue(Grid.RowSpanProperty, 7);
            BoxPinSelector.SetValue(BoxView.BackgroundColorProperty, new Color(0.6, 0.6, 0.6, 0.6));
            BoxPinSelector.SetValue(BoxView.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("10"));
            BoxPinSelector.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            BoxPinSelector.SetValue(View.MarginProperty, new Thickness(10, 0, 10, 0));
            grid.Children.Add(BoxPinSelector);
            btnWaterPin.Clicked += this.setWaterPin;
            btnWaterPin.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            btnWaterPin.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnWaterPin.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            btnWaterPin.SetValue(Grid.RowProperty, 4);
            btnWaterPin.SetValue(Grid.RowSpanProperty, 2);
            btnWaterPin.SetValue(View.MarginProperty, new Thickness(10, 0, 0, 0));
            btnWaterPin.SetValue(Grid.ColumnProperty, 4);
            btnWaterPin.SetValue(Grid.ColumnSpanProperty, 1);
            btnWaterPin.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
            btnWaterPin.SetValue(Xamarin.Forms.ImageButton.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("WaterPin.png"));
            btnWaterPin.SetValue(Xamarin.Forms.ImageButton.PaddingProperty, new Thickness(0, 0, 0, 0));
            btnWaterPin.SetValue(Xamarin.Forms.ImageButton.AspectProperty, Aspect.AspectFit);
            btnWaterPin.SetValue(Xamarin.Forms.VisualElement.ScaleProperty,  1.3);

            grid.Children.Add(btnWaterPin);
            btnCarPin.Clicked += this.setCarPin;
            btnCarPin.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            btnCarPin.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnCarPin.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            btnCarPin.SetValue(Grid.RowProperty, 4);
            btnCarPin.SetValue(Grid.RowSpanProperty, 2);
            btnCarPin.SetValue(View.MarginProperty, new Thickness(0, 0, 10, 0));
            btnCarPin.SetValue(Grid.ColumnProperty, 5);
            btnCarPin.SetValue(Grid.ColumnSpanProperty, 1);
            btnCarPin.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
            btnCarPin.SetValue(Xamarin.Forms.ImageButton.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("CarPin.png"));
            btnCarPin.SetValue(Xamarin.Forms.ImageButton.PaddingProperty, new Thickness(0, 0, 0, 0));
            btnCarPin.SetValue(Xamarin.Forms.ImageButton.AspectProperty, Aspect.AspectFit);
            btnCarPin.SetValue(Xamarin.Forms.VisualElement.ScaleProperty, 1.3);

            grid.Children.Add(btnCarPin);
            btnCampPin.Clicked += this.setCampPin;
            btnCampPin.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            btnCampPin.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnCampPin.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            btnCampPin.SetValue(Grid.RowProperty, 6);
            btnCampPin.SetValue(Grid.RowSpanProperty, 2);
            btnCampPin.SetValue(View.MarginProperty, new Thickness(10, 0, 0, 0));
            btnCampPin.SetValue(Grid.ColumnProperty, 4);
            btnCampPin.SetValue(Grid.ColumnSpanProperty, 1);
            btnCampPin.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
            btnCampPin.SetValue(Xamarin.Forms.ImageButton.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("CampPin.png"));
            btnCampPin.SetValue(Xamarin.Forms.ImageButton.PaddingProperty, new Thickness(0, 0, 0, 0));
            btnCampPin.SetValue(Xamarin.Forms.ImageButton.AspectProperty, Aspect.AspectFit);
            btnCampPin.SetValue(Xamarin.Forms.VisualElement.ScaleProperty, 1.3);

            grid.Children.Add(btnCampPin);
            btnAnimalPin.Clicked += this.setAnimalPin;
            btnAnimalPin.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            btnAnimalPin.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnAnimalPin.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            btnAnimalPin.SetValue(Grid.RowProperty, 6);
            btnAnimalPin.SetValue(Grid.RowSpanProperty, 2);
            btnAnimalPin.SetValue(View.MarginProperty, new Thickness(0, 0, 10, 0));
            btnAnimalPin.SetValue(Grid.ColumnProperty, 5);
            btnAnimalPin.SetValue(Grid.ColumnSpanProperty, 1);
            btnAnimalPin.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
            btnAnimalPin.SetValue(Xamarin.Forms.ImageButton.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("AnimalPin.png"));
            btnAnimalPin.SetValue(Xamarin.Forms.ImageButton.PaddingProperty, new Thickness(0, 0, 0, 0));
            btnAnimalPin.SetValue(Xamarin.Forms.ImageButton.AspectProperty, Aspect.AspectFit);
            btnAnimalPin.SetValue(Xamarin.Forms.VisualElement.ScaleProperty, 1.3);
            grid.Children.Add(btnAnimalPin);

            btnKillPin.Clicked += this.setKillPin;
            btnKillPin.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            btnKillPin.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnKillPin.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            btnKillPin.SetValue(Grid.RowProperty, 8);
            btnKillPin.SetValue(Grid.RowSpanProperty, 2);
            btnKillPin.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 0));
            btnKillPin.SetValue(Grid.ColumnProperty, 4);
            btnKillPin.SetValue(Grid.ColumnSpanProperty, 2);
            btnKillPin.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            btnKillPin.SetValue(Xamarin.Forms.ImageButton.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("KillPin.png"));
            btnKillPin.SetValue(Xamarin.Forms.ImageButton.PaddingProperty, new Thickness(0, 0, 0, 0));
            btnKillPin.SetValue(Xamarin.Forms.ImageButton.AspectProperty, Aspect.AspectFit);
            btnKillPin.SetValue(Xamarin.Forms.VisualElement.ScaleProperty, 0.8);
            grid.Children.Add(btnKillPin);

            btnPinTypes.Clicked += this.pinTypesClicked;
            btnPinTypes.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
            btnPinTypes.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("true"));
            btnPinTypes.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            btnPinTypes.SetValue(Grid.RowProperty, 9);
            btnPinTypes.SetValue(Grid.RowSpanProperty, 2);
            btnPinTypes.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 0));
            btnPinTypes.SetValue(Grid.ColumnProperty, 4);
            btnPinTypes.SetValue(Grid.ColumnSpanProperty, 2);
            btnPinTypes.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
            btnPinTypes.SetValue(Xamarin.Forms.ImageButton.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("MenuPlus.png"));
            btnPinTypes.SetValue(Xamarin.Forms.ImageButton.PaddingProperty, new Thickness(0, 0, 0, 0));
            btnPinTypes.SetValue(Xamarin.Forms.ImageButton.AspectProperty, Aspect.AspectFill);
            btnPinTypes.SetValue(Xamarin.Forms.VisualElement.ScaleProperty, 0.7);
            grid.Children.Add(btnPinTypes);

            btnLinkLineShadow.SetValue(Grid.ColumnProperty, 2);
            btnLinkLineShadow.SetValue(Grid.ColumnSpanProperty, 2);
            btnLinkLineShadow.SetValue(Grid.RowProperty, 11);
            btnLinkLineShadow.SetValue(Grid.RowSpanProperty, 1);
            btnLinkLineShadow.SetValue(Sharpnado.Shades.Shadows.CornerRadiusProperty, 10);
            btnLinkLineShadow.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnLinkLineShadow.SetValue(Sharpnado.Shades.Shadows.ShadesProperty, new Sharpnado.Shades.SingleShadeExtension { Offset = (Xamarin.Forms.Point)new PointTypeConverter().ConvertFromInvariantString("3, 3"), Opacity = 0.6, Color = Color.Gray }.ProvideValue(null));

            btnLinkLine.SetValue(Button.TextProperty, "Don't link");
            btnLinkLine.Clicked += this.linkLine;
            btnLinkLine.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            btnLinkLine.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            btnLinkLine.SetValue(Button.TextColorProperty, Color.Black);
            btnLinkLine.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            btnLinkLine.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
            btnLinkLine.SetValue(Button.BorderWidthProperty, 0.0);
            btnLinkLine.SetValue(Button.BorderColorProperty, Color.Silver);
            btnLinkLine.SetValue(Button.CornerRadiusProperty, 10);
            btnLinkLineShadow.SetValue(ContentView.ContentProperty, btnLinkLine);
            grid.Children.Add(btnLinkLineShadow);

            Content = grid;
        }
    }
}
