/*
 * Builds TalepOlusturPage's whole layout in code, bound to TalepOlusturViewModel. Four grid rows
 * hold a title bar with a busy spinner, a status strip, a scrolling body, and a bottom bar with
 * the save and send buttons. The scrolling body contains line entry, the line list and the
 * requisition details. Bindings name view model members through nameof, and the item templates
 * reach the view model's commands through ancestor binding sources. Resource keys are resolved by
 * KaynakBul, which checks the page's resources first and then the application's.
 */
using System.Collections.Generic;
using CommunityToolkit.Maui.Converters;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Graphics;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepOlusturPage : ContentPage
{
	/// <summary>
	/// Mesgul drives the spinner and, through the inverted-bool converter, the enabled state of
	/// both bottom buttons, so neither can be pressed while a save runs. The status strip shows
	/// only when DurumVar is true. Two HataVar triggers pick its background: the Error colour for
	/// errors, or a light or dark surface colour otherwise. Error text turns white and bold.
	/// </summary>
	private void InitializeComponent()
	{
		Title = "Talep Oluştur";
		this.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)KaynakBul("PageBg"), (Color)KaynakBul("PageBgDark"));

		var tersBool = new InvertedBoolConverter();
		Resources.Add("InvertedBoolConverter", tersBool);

		var anaGrid = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star),
				new RowDefinition(GridLength.Auto))
		};

		var baslikCercevesi = new Border
		{
			BackgroundColor = (Color)KaynakBul("Primary"),
			Padding = new Thickness(12, 10),
			Stroke = Brush.Transparent,
			StrokeThickness = 0
		};
		Grid.SetRow(baslikCercevesi, 0);
		var baslikGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto))
		};
		var baslikEtiketi = new Label
		{
			TextColor = Colors.White,
			FontAttributes = FontAttributes.Bold,
			FontSize = (double)KaynakBul("FontEmphasis"),
			VerticalOptions = LayoutOptions.Center
		};
		baslikEtiketi.SetBinding(Label.TextProperty, new Binding(nameof(TalepOlusturViewModel.BaslikMetni)));
		baslikGrid.Children.Add(baslikEtiketi);
		var mesgulGostergesi = new ActivityIndicator
		{
			Color = Colors.White,
			VerticalOptions = LayoutOptions.Center
		};
		Grid.SetColumn(mesgulGostergesi, 1);
		mesgulGostergesi.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(TalepOlusturViewModel.Mesgul)));
		mesgulGostergesi.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TalepOlusturViewModel.Mesgul)));
		baslikGrid.Children.Add(mesgulGostergesi);
		baslikCercevesi.Content = baslikGrid;
		anaGrid.Children.Add(baslikCercevesi);

		var durumCercevesi = new Border
		{
			Padding = new Thickness(12, 8),
			Stroke = Brush.Transparent,
			StrokeThickness = 0
		};
		Grid.SetRow(durumCercevesi, 1);
		durumCercevesi.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TalepOlusturViewModel.DurumVar)));
		var hataTetikleyici = new DataTrigger(typeof(Border))
		{
			Binding = new Binding(nameof(TalepOlusturViewModel.HataVar)),
			Value = true
		};
		hataTetikleyici.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = KaynakBul("Error") });
		durumCercevesi.Triggers.Add(hataTetikleyici);
		var normalTetikleyici = new DataTrigger(typeof(Border))
		{
			Binding = new Binding(nameof(TalepOlusturViewModel.HataVar)),
			Value = false
		};
		var normalArkaPlan = new Setter { Property = VisualElement.BackgroundColorProperty };
		normalArkaPlan.Value = TemaBaglantisi(normalArkaPlan, KaynakBul("SurfaceVariant"), KaynakBul("SurfaceVariantDark"));
		normalTetikleyici.Setters.Add(normalArkaPlan);
		durumCercevesi.Triggers.Add(normalTetikleyici);
		var durumEtiketi = new Label
		{
			FontSize = (double)KaynakBul("FontSmall"),
			LineBreakMode = LineBreakMode.WordWrap
		};
		durumEtiketi.SetBinding(Label.TextProperty, new Binding(nameof(TalepOlusturViewModel.DurumMesaji)));
		var hataYaziTetikleyici = new DataTrigger(typeof(Label))
		{
			Binding = new Binding(nameof(TalepOlusturViewModel.HataVar)),
			Value = true
		};
		hataYaziTetikleyici.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.White });
		hataYaziTetikleyici.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
		durumEtiketi.Triggers.Add(hataYaziTetikleyici);
		durumCercevesi.Content = durumEtiketi;
		anaGrid.Children.Add(durumCercevesi);

		var kaydirma = new ScrollView { Padding = new Thickness(12, 10) };
		Grid.SetRow(kaydirma, 2);
		var icerik = new VerticalStackLayout { Spacing = 12 };

		var satirEkleKarti = new Border
		{
			StyleClass = new List<string> { "Card" },
			Padding = new Thickness(14, 12)
		};
		var satirEkleYigini = new VerticalStackLayout { Spacing = 10 };
		satirEkleYigini.Children.Add(new Label
		{
			Text = "SATIR EKLE",
			StyleClass = new List<string> { "SectionHeader" }
		});
		var aramaCercevesi = new Border { StyleClass = new List<string> { "FieldEntry" } };
		var aramaKutusu = new Entry
		{
			Placeholder = "Ürün ara (kod / ad)...",
			StyleClass = new List<string> { "FieldEntryBox" },
			ClearButtonVisibility = ClearButtonVisibility.WhileEditing
		};
		aramaKutusu.SetBinding(Entry.TextProperty, new Binding(nameof(TalepOlusturViewModel.AramaMetni)));
		aramaCercevesi.Content = aramaKutusu;
		satirEkleYigini.Children.Add(aramaCercevesi);

		var aramaSonuclari = new CollectionView
		{
			HeightRequest = 220,
			SelectionMode = SelectionMode.None
		};
		aramaSonuclari.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(TalepOlusturViewModel.AramaSonuclari)));
		aramaSonuclari.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TalepOlusturViewModel.AramaSonucuVar)));
		aramaSonuclari.ItemTemplate = UrunSonucuSablonu();
		satirEkleYigini.Children.Add(aramaSonuclari);

		var serbestGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto)),
			ColumnSpacing = 8
		};
		var serbestAdCercevesi = new Border { StyleClass = new List<string> { "FieldEntry" } };
		Grid.SetColumn(serbestAdCercevesi, 0);
		var serbestAdKutusu = new Entry
		{
			Placeholder = "Serbest ad (örn: 10mm somun)",
			StyleClass = new List<string> { "FieldEntryBox" }
		};
		serbestAdKutusu.SetBinding(Entry.TextProperty, new Binding(nameof(TalepOlusturViewModel.SerbestAd)));
		serbestAdCercevesi.Content = serbestAdKutusu;
		serbestGrid.Children.Add(serbestAdCercevesi);
		var birimCercevesi = new Border
		{
			StyleClass = new List<string> { "FieldEntry" },
			MinimumWidthRequest = 86
		};
		Grid.SetColumn(birimCercevesi, 1);
		var birimSecici = new Picker
		{
			Title = "Birim",
			ItemDisplayBinding = new Binding(nameof(BirimOzet.Gosterim)),
			FontSize = (double)KaynakBul("FontSmall")
		};
		birimSecici.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(TalepOlusturViewModel.Birimler)));
		birimSecici.SetBinding(Picker.SelectedItemProperty, new Binding(nameof(TalepOlusturViewModel.SerbestBirim)));
		birimCercevesi.Content = birimSecici;
		serbestGrid.Children.Add(birimCercevesi);
		var ekleDugmesi = new Button
		{
			Text = "EKLE",
			StyleClass = new List<string> { "PrimaryButton" },
			MinimumHeightRequest = 48
		};
		Grid.SetColumn(ekleDugmesi, 2);
		ekleDugmesi.SetBinding(Button.CommandProperty, new Binding(nameof(TalepOlusturViewModel.SerbestEkleCommand)));
		serbestGrid.Children.Add(ekleDugmesi);
		satirEkleYigini.Children.Add(serbestGrid);

		var linktenEkleDugmesi = new Button
		{
			Text = "🔗  LİNKTEN EKLE (panodaki link otomatik)",
			StyleClass = new List<string> { "GhostButton" },
			MinimumHeightRequest = 48
		};
		linktenEkleDugmesi.SetBinding(Button.CommandProperty, new Binding(nameof(TalepOlusturViewModel.LinktenEkleCommand)));
		satirEkleYigini.Children.Add(linktenEkleDugmesi);
		satirEkleKarti.Content = satirEkleYigini;
		icerik.Children.Add(satirEkleKarti);

		icerik.Children.Add(new Label
		{
			Text = "SATIRLAR",
			StyleClass = new List<string> { "SectionHeader" }
		});
		var satirYokEtiketi = new Label
		{
			Text = "Henüz satır yok — yukarıdan ürün arayın, serbest yazın ya da link yapıştırın.",
			StyleClass = new List<string> { "MetaLabel" }
		};
		satirYokEtiketi.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TalepOlusturViewModel.SatirYok)));
		icerik.Children.Add(satirYokEtiketi);

		var satirListesi = new VerticalStackLayout { Spacing = 8 };
		satirListesi.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(TalepOlusturViewModel.Satirlar)));
		BindableLayout.SetItemTemplate(satirListesi, new DataTemplate(SatirSablonu));
		icerik.Children.Add(satirListesi);

		var bilgiKarti = new Border
		{
			StyleClass = new List<string> { "Card" },
			Padding = new Thickness(14, 12)
		};
		var bilgiYigini = new VerticalStackLayout { Spacing = 10 };
		bilgiYigini.Children.Add(new Label
		{
			Text = "BİLGİLER",
			StyleClass = new List<string> { "SectionHeader" }
		});
		var bilgiGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)),
			ColumnSpacing = 10
		};
		var oncelikYigini = new VerticalStackLayout { Spacing = 4 };
		Grid.SetColumn(oncelikYigini, 0);
		oncelikYigini.Children.Add(new Label
		{
			Text = "Öncelik",
			StyleClass = new List<string> { "MetaLabel" }
		});
		var oncelikCercevesi = new Border { StyleClass = new List<string> { "FieldEntry" } };
		var oncelikSecici = new Picker { Title = "Öncelik", FontSize = (double)KaynakBul("FontSmall") };
		oncelikSecici.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(TalepOlusturViewModel.OncelikSecenekleri)));
		oncelikSecici.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(TalepOlusturViewModel.OncelikIndex)));
		oncelikCercevesi.Content = oncelikSecici;
		oncelikYigini.Children.Add(oncelikCercevesi);
		bilgiGrid.Children.Add(oncelikYigini);
		var tarihYigini = new VerticalStackLayout { Spacing = 4 };
		Grid.SetColumn(tarihYigini, 1);
		tarihYigini.Children.Add(new Label
		{
			Text = "Gereken tarih",
			StyleClass = new List<string> { "MetaLabel" }
		});
		var tarihCercevesi = new Border { StyleClass = new List<string> { "FieldEntry" } };
		var tarihSecici = new DatePicker { FontSize = (double)KaynakBul("FontSmall") };
		tarihSecici.SetBinding(DatePicker.DateProperty, new Binding(nameof(TalepOlusturViewModel.GerekenTarih)));
		tarihCercevesi.Content = tarihSecici;
		tarihYigini.Children.Add(tarihCercevesi);
		bilgiGrid.Children.Add(tarihYigini);
		bilgiYigini.Children.Add(bilgiGrid);
		var amacCercevesi = new Border { StyleClass = new List<string> { "FieldEntry" } };
		var amacKutusu = new Entry
		{
			Placeholder = "Amaç / gerekçe (opsiyonel)",
			StyleClass = new List<string> { "FieldEntryBox" }
		};
		amacKutusu.SetBinding(Entry.TextProperty, new Binding(nameof(TalepOlusturViewModel.Amac)));
		amacCercevesi.Content = amacKutusu;
		bilgiYigini.Children.Add(amacCercevesi);
		bilgiKarti.Content = bilgiYigini;
		icerik.Children.Add(bilgiKarti);

		kaydirma.Content = icerik;
		anaGrid.Children.Add(kaydirma);

		var altCubuk = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)),
			ColumnSpacing = 10,
			Padding = new Thickness(12, 8, 12, 12)
		};
		Grid.SetRow(altCubuk, 3);
		altCubuk.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)KaynakBul("PageBg"), (Color)KaynakBul("PageBgDark"));
		var kaydetDugmesi = new Button
		{
			Text = "KAYDET (TASLAK)",
			StyleClass = new List<string> { "PrimaryButton" },
			MinimumHeightRequest = 52
		};
		Grid.SetColumn(kaydetDugmesi, 0);
		kaydetDugmesi.SetBinding(Button.CommandProperty, new Binding(nameof(TalepOlusturViewModel.KaydetCommand)));
		kaydetDugmesi.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(TalepOlusturViewModel.Mesgul), converter: tersBool));
		altCubuk.Children.Add(kaydetDugmesi);
		var gonderDugmesi = new Button
		{
			Text = "ONAYA GÖNDER",
			StyleClass = new List<string> { "BigPrimary" },
			MinimumHeightRequest = 52
		};
		Grid.SetColumn(gonderDugmesi, 1);
		gonderDugmesi.SetBinding(Button.CommandProperty, new Binding(nameof(TalepOlusturViewModel.KaydetVeGonderCommand)));
		gonderDugmesi.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(TalepOlusturViewModel.Mesgul), converter: tersBool));
		altCubuk.Children.Add(gonderDugmesi);
		anaGrid.Children.Add(altCubuk);

		Content = anaGrid;
	}

	/// <summary>
	/// Checks the page's own resources first, where InitializeComponent registers the inverted-bool
	/// converter, then the application resources. The application lookup uses the indexer, which
	/// throws when the key is absent.
	/// </summary>
	private object KaynakBul(string anahtar)
	{
		if (Resources.TryGetValue(anahtar, out var deger))
			return deger;
		return Application.Current.Resources[anahtar];
	}

	/// <summary>
	/// A Setter has no SetAppThemeColor, so an AppThemeBindingExtension is run by hand. It receives
	/// an IProvideValueTarget naming the setter and its property through a XamlServiceProvider, and
	/// returns a binding that follows the app theme between the light and dark values.
	/// </summary>
	private static BindingBase TemaBaglantisi(Setter setter, object acik, object koyu)
	{
		var servisler = new XamlServiceProvider();
		servisler.Add(typeof(IProvideValueTarget), new ValueTargetProvider(setter, setter.Property));
		return ((IMarkupExtension<BindingBase>)new AppThemeBindingExtension { Light = acik, Dark = koyu }).ProvideValue(servisler);
	}

	/// <summary>
	/// Each search hit shows its name, a "code · base unit" line such as "VD-10 · AD", and a plus
	/// sign. A tap anywhere on the row runs UrunSecCommand with that BarkodCozumu, which adds it as
	/// a line.
	/// </summary>
	private DataTemplate UrunSonucuSablonu() => new DataTemplate(() =>
	{
		var satir = new Grid
		{
			Padding = new Thickness(4, 6),
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto)
			},
			ColumnSpacing = 8
		};

		var dokunma = new TapGestureRecognizer();
		dokunma.SetBinding(TapGestureRecognizer.CommandProperty,
			new Binding("UrunSecCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TalepOlusturViewModel))));
		dokunma.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
		satir.GestureRecognizers.Add(dokunma);

		var adEtiketi = new Label
		{
			FontSize = (double)KaynakBul("FontSmall"),
			LineBreakMode = LineBreakMode.TailTruncation
		};
		adEtiketi.SetBinding(Label.TextProperty, new Binding(nameof(BarkodCozumu.Ad)));
		adEtiketi.SetAppThemeColor(Label.TextColorProperty, (Color)KaynakBul("TextPrimary"), (Color)KaynakBul("TextPrimaryDark"));

		var kodEtiketi = new Label
		{
			FontSize = (double)KaynakBul("FontMicro")
		};
		kodEtiketi.SetAppThemeColor(Label.TextColorProperty, (Color)KaynakBul("TextHint"), (Color)KaynakBul("TextHintDark"));
		kodEtiketi.SetBinding(Label.TextProperty, new MultiBinding
		{
			StringFormat = "{0} · {1}",
			Bindings =
			{
				new Binding(nameof(BarkodCozumu.Kod)),
				new Binding(nameof(BarkodCozumu.TemelBirimKodu))
			}
		});

		var bilgiler = new VerticalStackLayout
		{
			Spacing = 0
		};
		Grid.SetColumn(bilgiler, 0);
		bilgiler.Children.Add(adEtiketi);
		bilgiler.Children.Add(kodEtiketi);
		satir.Children.Add(bilgiler);

		var ekleEtiketi = new Label
		{
			Text = "＋",
			FontSize = 22,
			VerticalOptions = LayoutOptions.Center,
			TextColor = (Color)KaynakBul("Success")
		};
		Grid.SetColumn(ekleEtiketi, 1);
		satir.Children.Add(ekleEtiketi);

		return satir;
	});

	// Taslak satırı kartı: ad, özet (AltMetin), miktar/birim; dokununca satır ekranı, ✕ ile silinir.
	private object SatirSablonu()
	{
		// One ancestor source serves both the open and delete commands, since inside the template
		// the BindingContext is the TaslakSatir rather than the view model.
		var vmKaynagi = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TalepOlusturViewModel));
		var kart = new Border
		{
			StyleClass = new List<string> { "Card" },
			Padding = new Thickness(12, 10)
		};
		var satir = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto)),
			ColumnSpacing = 8
		};

		var bilgiler = new VerticalStackLayout { Spacing = 2 };
		var acDokunma = new TapGestureRecognizer();
		// Only the text column opens the line screen. The ✕ sits in a separate column, so a delete
		// tap does not also open the line.
		acDokunma.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TalepOlusturViewModel.SatirAcCommand), source: vmKaynagi));
		acDokunma.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
		bilgiler.GestureRecognizers.Add(acDokunma);
		var adEtiketi = new Label
		{
			FontAttributes = FontAttributes.Bold,
			FontSize = (double)KaynakBul("FontSmall"),
			LineBreakMode = LineBreakMode.TailTruncation
		};
		adEtiketi.SetBinding(Label.TextProperty, new Binding(nameof(TaslakSatir.Ad)));
		adEtiketi.SetAppThemeColor(Label.TextColorProperty, (Color)KaynakBul("TextPrimary"), (Color)KaynakBul("TextPrimaryDark"));
		bilgiler.Children.Add(adEtiketi);
		var altEtiketi = new Label { StyleClass = new List<string> { "MetaLabel" }, FontSize = (double)KaynakBul("FontMicro") };
		altEtiketi.SetBinding(Label.TextProperty, new Binding(nameof(TaslakSatir.AltMetin)));
		bilgiler.Children.Add(altEtiketi);
		var miktarEtiketi = new Label { StyleClass = new List<string> { "MetaLabel" } };
		// The format "{0:0.##}" drops trailing zeros and keeps at most two decimals. For example,
		// Miktar 2.50 with "KG" shows as "2.5 KG" (using the current culture's separator), and 3
		// shows as "3 KG".
		miktarEtiketi.SetBinding(Label.TextProperty, new MultiBinding
		{
			StringFormat = "{0:0.##} {1}",
			Bindings =
			{
				new Binding(nameof(TaslakSatir.Miktar)),
				new Binding(nameof(TaslakSatir.BirimKodu))
			}
		});
		bilgiler.Children.Add(miktarEtiketi);
		satir.Children.Add(bilgiler);

		var silEtiketi = new Label
		{
			Text = "✕",
			FontSize = 20,
			VerticalOptions = LayoutOptions.Center,
			TextColor = (Color)KaynakBul("Error")
		};
		var silDokunma = new TapGestureRecognizer();
		silDokunma.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TalepOlusturViewModel.SatirSilCommand), source: vmKaynagi));
		silDokunma.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
		silEtiketi.GestureRecognizers.Add(silDokunma);
		Grid.SetColumn(silEtiketi, 1);
		satir.Children.Add(silEtiketi);

		kart.Content = satir;
		return kart;
	}
}
