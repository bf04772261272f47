/*
 * Builds in code the card shown for each quote: company and status on top, total and delivery text
 * below, then a star row with the rating note. When SecildiMi is true, triggers give the card a
 * green border 2 units wide and turn the status text the same green. Tapping the stars runs
 * PuanlaCommand on the nearest ancestor TalepDetayViewModel, passing the tapped quote. Font sizes
 * and text colours are looked up by key in the application resources.
 */
using System.Collections.Generic;
using CYRIVIA.Mobile.Services.Api;
using CYRIVIA.Mobile.ViewModels.Talep;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CYRIVIA.Mobile.Views.Talep;

public partial class TalepDetayPage : ContentPage
{
	private sealed partial class TeklifSablonu
	{
		/// <summary>
		/// One colour is shared by both selection triggers, so the border and the status text stay
		/// the same green.
		/// </summary>
		private static readonly Color SeciliRenk = Color.FromArgb("#2E7D32");

		/// <summary>
		/// Each call builds a new view tree, so no view is shared between quote items.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var kart = new Border
			{
				StyleClass = new List<string> { "Card" },
				Padding = new Thickness(12, 10)
			};

			var kartSecimTetigi = new DataTrigger(typeof(Border))
			{
				Binding = new Binding(nameof(TeklifOzetM.SecildiMi)),
				Value = "True"
			};
			kartSecimTetigi.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(SeciliRenk) });
			kartSecimTetigi.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 2.0 });
			kart.Triggers.Add(kartSecimTetigi);

			var icerik = new VerticalStackLayout { Spacing = 4 };

			// The company column takes the remaining width and truncates at the end, so a long
			// name cannot push the status label out of the row.
			var ustSatir = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Auto)
				},
				ColumnSpacing = 8
			};

			var firmaEtiketi = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = (double)Kaynak("FontSmall"),
				LineBreakMode = LineBreakMode.TailTruncation
			};
			Grid.SetColumn(firmaEtiketi, 0);
			firmaEtiketi.SetBinding(Label.TextProperty, nameof(TeklifOzetM.Firma));
			firmaEtiketi.SetAppThemeColor(Label.TextColorProperty, (Color)Kaynak("TextPrimary"), (Color)Kaynak("TextPrimaryDark"));
			ustSatir.Children.Add(firmaEtiketi);

			var durumEtiketi = new Label
			{
				FontSize = (double)Kaynak("FontMicro"),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(durumEtiketi, 1);
			durumEtiketi.SetBinding(Label.TextProperty, nameof(TeklifOzetM.DurumMetni));
			var durumSecimTetigi = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(nameof(TeklifOzetM.SecildiMi)),
				Value = "True"
			};
			durumSecimTetigi.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = SeciliRenk });
			durumEtiketi.Triggers.Add(durumSecimTetigi);
			ustSatir.Children.Add(durumEtiketi);

			icerik.Children.Add(ustSatir);

			var ozetEtiketi = new Label { StyleClass = new List<string> { "MetaLabel" } };
			// For example, a ToplamMetni of "1.250,00 TL" and a TeslimMetni of "3 gün" show as
			// "1.250,00 TL · Teslim: 3 gün".
			ozetEtiketi.SetBinding(Label.TextProperty, new MultiBinding
			{
				StringFormat = "{0} · Teslim: {1}",
				Bindings =
				{
					new Binding(nameof(TeklifOzetM.ToplamMetni)),
					new Binding(nameof(TeklifOzetM.TeslimMetni))
				}
			});
			icerik.Children.Add(ozetEtiketi);

			var puanSatiri = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Star)
				},
				ColumnSpacing = 8
			};

			var yildizEtiketi = new Label
			{
				FontSize = 18,
				TextColor = Color.FromArgb("#E6A817")
			};
			Grid.SetColumn(yildizEtiketi, 0);
			yildizEtiketi.SetBinding(Label.TextProperty, nameof(TeklifOzetM.YildizGosterim));

			var puanlaDokunma = new TapGestureRecognizer();
			// Inside the template the BindingContext is the quote, so the command is taken from
			// the nearest ancestor whose BindingContext is a TalepDetayViewModel. The "." binding
			// then passes the quote itself as the parameter.
			puanlaDokunma.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
				"PuanlaCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TalepDetayViewModel))));
			puanlaDokunma.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			yildizEtiketi.GestureRecognizers.Add(puanlaDokunma);
			puanSatiri.Children.Add(yildizEtiketi);

			var notEtiketi = new Label
			{
				FontSize = (double)Kaynak("FontMicro"),
				StyleClass = new List<string> { "MetaLabel" },
				LineBreakMode = LineBreakMode.WordWrap,
				MaxLines = 2,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(notEtiketi, 1);
			notEtiketi.SetBinding(Label.TextProperty, nameof(TeklifOzetM.YildizNotu));
			puanSatiri.Children.Add(notEtiketi);

			icerik.Children.Add(puanSatiri);

			kart.Content = icerik;
			return kart;
		}

		/// <summary>
		/// A missing key or absent application yields null. The (double) casts in this class cannot
		/// unbox null, so every font key used must exist.
		/// </summary>
		private static object Kaynak(string anahtar)
		{
			object deger = null;
			Application.Current?.Resources.TryGetValue(anahtar, out deger);
			return deger;
		}
	}
}
