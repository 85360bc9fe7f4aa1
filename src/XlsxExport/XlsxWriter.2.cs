/*
 * Builds the workbook's complete DrawingML theme as one in-memory element tree and attaches it to
 * the theme part passed in. GenerateThemePart1Content works bottom-up. It creates leaf colors,
 * fonts and effect values first, appends them into their containers (color scheme, font scheme,
 * format scheme), appends those into ThemeElements and the root Theme, and finally assigns the
 * root to themePart1.Theme. The method reads no instance state or input data, so each call
 * produces the same theme. The caller must already have created the ThemePart inside the package.
 * Because the schema fixes the order of child elements, the order of the Append calls is part of
 * producing a valid part, not just a matter of style.
 */
using System;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Math;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.CustomProperties;
using D = DocumentFormat.OpenXml.Drawing;
using X14 = DocumentFormat.OpenXml.Office2010.Excel;
using X15 = DocumentFormat.OpenXml.Office2013.Excel;
using x15ac = DocumentFormat.OpenXml.Office2013.ExcelAc;
using B = DocumentFormat.OpenXml.Office2010.Excel;
using BudgetEng;

namespace BudgetEng.XlsxExport
{
    public partial class XlsxWriter
    {
        // Generates content of themePart1.
        private void GenerateThemePart1Content(ThemePart themePart1)
        {
            // Root element of the theme part. Name is only the theme's display label; the colors,
            // fonts and effects that other parts of the workbook resolve come from the three
            // schemes appended below.
            D.Theme theme1 = new D.Theme() { Name = "Tema di Office" };
            // Declares the DrawingML namespace under the conventional prefix "a" on the root, so
            // every descendant element serializes with that prefix instead of repeating its own
            // namespace declaration.
            theme1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            // ThemeElements must contain exactly the color scheme, font scheme and format scheme,
            // in that order. It stays empty until all three are complete and is filled near the
            // end of the method.
            D.ThemeElements themeElements1 = new D.ThemeElements();

            // The color scheme defines twelve named slots (dark 1, light 1, accent 1, hyperlink
            // and so on). Styles elsewhere refer to a slot by role rather than by RGB, so changing
            // a value here recolors everything that uses that role.
            D.ColorScheme colorScheme1 = new D.ColorScheme() { Name = "Office" };

            // Dark 1 and Light 1 follow the operating system's window-text and window-background
            // colors instead of fixed values. LastColor stores the RGB value to fall back on when
            // a reader cannot resolve the system color, here black for text and white for
            // background.
            D.Dark1Color dark1Color1 = new D.Dark1Color();
            D.SystemColor systemColor1 = new D.SystemColor() { Val = D.SystemColorValues.WindowText, LastColor = "000000" };

            dark1Color1.Append(systemColor1);

            D.Light1Color light1Color1 = new D.Light1Color();
            D.SystemColor systemColor2 = new D.SystemColor() { Val = D.SystemColorValues.Window, LastColor = "FFFFFF" };

            light1Color1.Append(systemColor2);

            // From here on each slot holds a fixed six-digit RGB hex value. The digits are the
            // red, green and blue bytes: for example "ED7D31" gives R = 0xED = 237, G = 0x7D =
            // 125, B = 0x31 = 49.
            D.Dark2Color dark2Color1 = new D.Dark2Color();
            D.RgbColorModelHex rgbColorModelHex1 = new D.RgbColorModelHex() { Val = "44546A" };

            dark2Color1.Append(rgbColorModelHex1);

            D.Light2Color light2Color1 = new D.Light2Color();
            D.RgbColorModelHex rgbColorModelHex2 = new D.RgbColorModelHex() { Val = "E7E6E6" };

            light2Color1.Append(rgbColorModelHex2);

            // Accent 1 to 6 are the palette slots that workbook elements reference as accent1
            // through accent6. Swapping two of these values swaps the colors of whatever refers to
            // those two slots.
            D.Accent1Color accent1Color1 = new D.Accent1Color();
            D.RgbColorModelHex rgbColorModelHex3 = new D.RgbColorModelHex() { Val = "5B9BD5" };

            accent1Color1.Append(rgbColorModelHex3);

            D.Accent2Color accent2Color1 = new D.Accent2Color();
            D.RgbColorModelHex rgbColorModelHex4 = new D.RgbColorModelHex() { Val = "ED7D31" };

            accent2Color1.Append(rgbColorModelHex4);

            D.Accent3Color accent3Color1 = new D.Accent3Color();
            D.RgbColorModelHex rgbColorModelHex5 = new D.RgbColorModelHex() { Val = "A5A5A5" };

            accent3Color1.Append(rgbColorModelHex5);

            D.Accent4Color accent4Color1 = new D.Accent4Color();
            D.RgbColorModelHex rgbColorModelHex6 = new D.RgbColorModelHex() { Val = "FFC000" };

            accent4Color1.Append(rgbColorModelHex6);

            D.Accent5Color accent5Color1 = new D.Accent5Color();
            D.RgbColorModelHex rgbColorModelHex7 = new D.RgbColorModelHex() { Val = "4472C4" };

            accent5Color1.Append(rgbColorModelHex7);

            D.Accent6Color accent6Color1 = new D.Accent6Color();
            D.RgbColorModelHex rgbColorModelHex8 = new D.RgbColorModelHex() { Val = "70AD47" };

            accent6Color1.Append(rgbColorModelHex8);

            // The hyperlink and followed-hyperlink colors close the scheme. They are built last
            // because they come last in the required sequence.
            D.Hyperlink hyperlink1 = new D.Hyperlink();
            D.RgbColorModelHex rgbColorModelHex9 = new D.RgbColorModelHex() { Val = "0563C1" };

            hyperlink1.Append(rgbColorModelHex9);

            D.FollowedHyperlinkColor followedHyperlinkColor1 = new D.FollowedHyperlinkColor();
            D.RgbColorModelHex rgbColorModelHex10 = new D.RgbColorModelHex() { Val = "954F72" };

            followedHyperlinkColor1.Append(rgbColorModelHex10);

            // The schema requires this exact sequence: dk1, lt1, dk2, lt2, accent1 to accent6,
            // hlink, folHlink. Appending in any other order yields a part that fails schema
            // validation, even though each element is valid on its own.
            colorScheme1.Append(dark1Color1);
            colorScheme1.Append(light1Color1);
            colorScheme1.Append(dark2Color1);
            colorScheme1.Append(light2Color1);
            colorScheme1.Append(accent1Color1);
            colorScheme1.Append(accent2Color1);
            colorScheme1.Append(accent3Color1);
            colorScheme1.Append(accent4Color1);
            colorScheme1.Append(accent5Color1);
            colorScheme1.Append(accent6Color1);
            colorScheme1.Append(hyperlink1);
            colorScheme1.Append(followedHyperlinkColor1);

            // The font scheme holds a major collection (headings) and a minor collection (body
            // text). Styles refer to "major" or "minor" rather than to a typeface name, so a
            // change here reaches every style that uses either collection.
            D.FontScheme fontScheme1 = new D.FontScheme() { Name = "Office" };

            // Major collection. Its Latin entry carries both the typeface name and a PANOSE
            // classification string, which a reader can use to pick a visually similar substitute
            // when that typeface is not installed.
            D.MajorFont majorFont1 = new D.MajorFont();
            D.LatinFont latinFont1 = new D.LatinFont() { Typeface = "Calibri Light", Panose = "020F0302020204030204" };
            // The east-asian and complex-script entries are schema-required positions that must
            // appear after the Latin entry and before any supplemental font.
            D.EastAsianFont eastAsianFont1 = new D.EastAsianFont() { Typeface = "" };
            D.ComplexScriptFont complexScriptFont1 = new D.ComplexScriptFont() { Typeface = "" };
            // Each supplemental font maps an ISO 15924 four-letter script code to the typeface
            // used for text in that script. The list is plain data: an entry can be added, removed
            // or changed without touching the rest of the tree.
            D.SupplementalFont supplementalFont1 = new D.SupplementalFont() { Script = "Jpan", Typeface = "游ゴシック Light" };
            D.SupplementalFont supplementalFont2 = new D.SupplementalFont() { Script = "Hang", Typeface = "맑은 고딕" };
            D.SupplementalFont supplementalFont3 = new D.SupplementalFont() { Script = "Hans", Typeface = "等线 Light" };
            D.SupplementalFont supplementalFont4 = new D.SupplementalFont() { Script = "Hant", Typeface = "新細明體" };
            D.SupplementalFont supplementalFont5 = new D.SupplementalFont() { Script = "Arab", Typeface = "Times New Roman" };
            D.SupplementalFont supplementalFont6 = new D.SupplementalFont() { Script = "Hebr", Typeface = "Times New Roman" };
            D.SupplementalFont supplementalFont7 = new D.SupplementalFont() { Script = "Thai", Typeface = "Tahoma" };
            D.SupplementalFont supplementalFont8 = new D.SupplementalFont() { Script = "Ethi", Typeface = "Nyala" };
            D.SupplementalFont supplementalFont9 = new D.SupplementalFont() { Script = "Beng", Typeface = "Vrinda" };
            D.SupplementalFont supplementalFont10 = new D.SupplementalFont() { Script = "Gujr", Typeface = "Shruti" };
            D.SupplementalFont supplementalFont11 = new D.SupplementalFont() { Script = "Khmr", Typeface = "MoolBoran" };
            D.SupplementalFont supplementalFont12 = new D.SupplementalFont() { Script = "Knda", Typeface = "Tunga" };
            D.SupplementalFont supplementalFont13 = new D.SupplementalFont() { Script = "Guru", Typeface = "Raavi" };
            D.SupplementalFont supplementalFont14 = new D.SupplementalFont() { Script = "Cans", Typeface = "Euphemia" };
            D.SupplementalFont supplementalFont15 = new D.SupplementalFont() { Script = "Cher", Typeface = "Plantagenet Cherokee" };
            D.SupplementalFont supplementalFont16 = new D.SupplementalFont() { Script = "Yiii", Typeface = "Microsoft Yi Baiti" };
            D.SupplementalFont supplementalFont17 = new D.SupplementalFont() { Script = "Tibt", Typeface = "Microsoft Himalaya" };
            D.SupplementalFont supplementalFont18 = new D.SupplementalFont() { Script = "Thaa", Typeface = "MV Boli" };
            D.SupplementalFont supplementalFont19 = new D.SupplementalFont() { Script = "Deva", Typeface = "Mangal" };
            D.SupplementalFont supplementalFont20 = new D.SupplementalFont() { Script = "Telu", Typeface = "Gautami" };
            D.SupplementalFont supplementalFont21 = new D.SupplementalFont() { Script = "Taml", Typeface = "Latha" };
            D.SupplementalFont supplementalFont22 = new D.SupplementalFont() { Script = "Syrc", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont23 = new D.SupplementalFont() { Script = "Orya", Typeface = "Kalinga" };
            D.SupplementalFont supplementalFont24 = new D.SupplementalFont() { Script = "Mlym", Typeface = "Kartika" };
            D.SupplementalFont supplementalFont25 = new D.SupplementalFont() { Script = "Laoo", Typeface = "DokChampa" };
            D.SupplementalFont supplementalFont26 = new D.SupplementalFont() { Script = "Sinh", Typeface = "Iskoola Pota" };
            D.SupplementalFont supplementalFont27 = new D.SupplementalFont() { Script = "Mong", Typeface = "Mongolian Baiti" };
            D.SupplementalFont supplementalFont28 = new D.SupplementalFont() { Script = "Viet", Typeface = "Times New Roman" };
            D.SupplementalFont supplementalFont29 = new D.SupplementalFont() { Script = "Uigh", Typeface = "Microsoft Uighur" };
            D.SupplementalFont supplementalFont30 = new D.SupplementalFont() { Script = "Geor", Typeface = "Sylfaen" };
            D.SupplementalFont supplementalFont31 = new D.SupplementalFont() { Script = "Armn", Typeface = "Arial" };
            D.SupplementalFont supplementalFont32 = new D.SupplementalFont() { Script = "Bugi", Typeface = "Leelawadee UI" };
            D.SupplementalFont supplementalFont33 = new D.SupplementalFont() { Script = "Bopo", Typeface = "Microsoft JhengHei" };
            D.SupplementalFont supplementalFont34 = new D.SupplementalFont() { Script = "Java", Typeface = "Javanese Text" };
            D.SupplementalFont supplementalFont35 = new D.SupplementalFont() { Script = "Lisu", Typeface = "Segoe UI" };
            D.SupplementalFont supplementalFont36 = new D.SupplementalFont() { Script = "Mymr", Typeface = "Myanmar Text" };
            D.SupplementalFont supplementalFont37 = new D.SupplementalFont() { Script = "Nkoo", Typeface = "Ebrima" };
            D.SupplementalFont supplementalFont38 = new D.SupplementalFont() { Script = "Olck", Typeface = "Nirmala UI" };
            D.SupplementalFont supplementalFont39 = new D.SupplementalFont() { Script = "Osma", Typeface = "Ebrima" };
            D.SupplementalFont supplementalFont40 = new D.SupplementalFont() { Script = "Phag", Typeface = "Phagspa" };
            // Syrn, Syrj and Syre repeat the typeface already given for Syrc. Each script code is
            // still listed separately because an entry applies only to its own code.
            D.SupplementalFont supplementalFont41 = new D.SupplementalFont() { Script = "Syrn", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont42 = new D.SupplementalFont() { Script = "Syrj", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont43 = new D.SupplementalFont() { Script = "Syre", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont44 = new D.SupplementalFont() { Script = "Sora", Typeface = "Nirmala UI" };
            D.SupplementalFont supplementalFont45 = new D.SupplementalFont() { Script = "Tale", Typeface = "Microsoft Tai Le" };
            D.SupplementalFont supplementalFont46 = new D.SupplementalFont() { Script = "Talu", Typeface = "Microsoft New Tai Lue" };
            D.SupplementalFont supplementalFont47 = new D.SupplementalFont() { Script = "Tfng", Typeface = "Ebrima" };

            // Child order inside MajorFont is Latin, east-asian, complex-script, then the
            // supplemental fonts. The supplemental entries are appended in the same order in which
            // they were declared above.
            majorFont1.Append(latinFont1);
            majorFont1.Append(eastAsianFont1);
            majorFont1.Append(complexScriptFont1);
            majorFont1.Append(supplementalFont1);
            majorFont1.Append(supplementalFont2);
            majorFont1.Append(supplementalFont3);
            majorFont1.Append(supplementalFont4);
            majorFont1.Append(supplementalFont5);
            majorFont1.Append(supplementalFont6);
            majorFont1.Append(supplementalFont7);
            majorFont1.Append(supplementalFont8);
            majorFont1.Append(supplementalFont9);
            majorFont1.Append(supplementalFont10);
            majorFont1.Append(supplementalFont11);
            majorFont1.Append(supplementalFont12);
            majorFont1.Append(supplementalFont13);
            majorFont1.Append(supplementalFont14);
            majorFont1.Append(supplementalFont15);
            majorFont1.Append(supplementalFont16);
            majorFont1.Append(supplementalFont17);
            majorFont1.Append(supplementalFont18);
            majorFont1.Append(supplementalFont19);
            majorFont1.Append(supplementalFont20);
            majorFont1.Append(supplementalFont21);
            majorFont1.Append(supplementalFont22);
            majorFont1.Append(supplementalFont23);
            majorFont1.Append(supplementalFont24);
            majorFont1.Append(supplementalFont25);
            majorFont1.Append(supplementalFont26);
            majorFont1.Append(supplementalFont27);
            majorFont1.Append(supplementalFont28);
            majorFont1.Append(supplementalFont29);
            majorFont1.Append(supplementalFont30);
            majorFont1.Append(supplementalFont31);
            majorFont1.Append(supplementalFont32);
            majorFont1.Append(supplementalFont33);
            majorFont1.Append(supplementalFont34);
            majorFont1.Append(supplementalFont35);
            majorFont1.Append(supplementalFont36);
            majorFont1.Append(supplementalFont37);
            majorFont1.Append(supplementalFont38);
            majorFont1.Append(supplementalFont39);
            majorFont1.Append(supplementalFont40);
            majorFont1.Append(supplementalFont41);
            majorFont1.Append(supplementalFont42);
            majorFont1.Append(supplementalFont43);
            majorFont1.Append(supplementalFont44);
            majorFont1.Append(supplementalFont45);
            majorFont1.Append(supplementalFont46);
            majorFont1.Append(supplementalFont47);

            // The minor collection uses the same script list as the major one. It differs only in
            // the Latin face and PANOSE string, the Jpan and Hans faces, the Arab, Hebr and Viet
            // faces, and the Khmr face. Keep the two script lists aligned when editing either one.
            D.MinorFont minorFont1 = new D.MinorFont();
            D.LatinFont latinFont2 = new D.LatinFont() { Typeface = "Calibri", Panose = "020F0502020204030204" };
            D.EastAsianFont eastAsianFont2 = new D.EastAsianFont() { Typeface = "" };
            D.ComplexScriptFont complexScriptFont2 = new D.ComplexScriptFont() { Typeface = "" };
            D.SupplementalFont supplementalFont48 = new D.SupplementalFont() { Script = "Jpan", Typeface = "游ゴシック" };
            D.SupplementalFont supplementalFont49 = new D.SupplementalFont() { Script = "Hang", Typeface = "맑은 고딕" };
            D.SupplementalFont supplementalFont50 = new D.SupplementalFont() { Script = "Hans", Typeface = "等线" };
            D.SupplementalFont supplementalFont51 = new D.SupplementalFont() { Script = "Hant", Typeface = "新細明體" };
            D.SupplementalFont supplementalFont52 = new D.SupplementalFont() { Script = "Arab", Typeface = "Arial" };
            D.SupplementalFont supplementalFont53 = new D.SupplementalFont() { Script = "Hebr", Typeface = "Arial" };
            D.SupplementalFont supplementalFont54 = new D.SupplementalFont() { Script = "Thai", Typeface = "Tahoma" };
            D.SupplementalFont supplementalFont55 = new D.SupplementalFont() { Script = "Ethi", Typeface = "Nyala" };
            D.SupplementalFont supplementalFont56 = new D.SupplementalFont() { Script = "Beng", Typeface = "Vrinda" };
            D.SupplementalFont supplementalFont57 = new D.SupplementalFont() { Script = "Gujr", Typeface = "Shruti" };
            D.SupplementalFont supplementalFont58 = new D.SupplementalFont() { Script = "Khmr", Typeface = "DaunPenh" };
            D.SupplementalFont supplementalFont59 = new D.SupplementalFont() { Script = "Knda", Typeface = "Tunga" };
            D.SupplementalFont supplementalFont60 = new D.SupplementalFont() { Script = "Guru", Typeface = "Raavi" };
            D.SupplementalFont supplementalFont61 = new D.SupplementalFont() { Script = "Cans", Typeface = "Euphemia" };
            D.SupplementalFont supplementalFont62 = new D.SupplementalFont() { Script = "Cher", Typeface = "Plantagenet Cherokee" };
            D.SupplementalFont supplementalFont63 = new D.SupplementalFont() { Script = "Yiii", Typeface = "Microsoft Yi Baiti" };
            D.SupplementalFont supplementalFont64 = new D.SupplementalFont() { Script = "Tibt", Typeface = "Microsoft Himalaya" };
            D.SupplementalFont supplementalFont65 = new D.SupplementalFont() { Script = "Thaa", Typeface = "MV Boli" };
            D.SupplementalFont supplementalFont66 = new D.SupplementalFont() { Script = "Deva", Typeface = "Mangal" };
            D.SupplementalFont supplementalFont67 = new D.SupplementalFont() { Script = "Telu", Typeface = "Gautami" };
            D.SupplementalFont supplementalFont68 = new D.SupplementalFont() { Script = "Taml", Typeface = "Latha" };
            D.SupplementalFont supplementalFont69 = new D.SupplementalFont() { Script = "Syrc", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont70 = new D.SupplementalFont() { Script = "Orya", Typeface = "Kalinga" };
            D.SupplementalFont supplementalFont71 = new D.SupplementalFont() { Script = "Mlym", Typeface = "Kartika" };
            D.SupplementalFont supplementalFont72 = new D.SupplementalFont() { Script = "Laoo", Typeface = "DokChampa" };
            D.SupplementalFont supplementalFont73 = new D.SupplementalFont() { Script = "Sinh", Typeface = "Iskoola Pota" };
            D.SupplementalFont supplementalFont74 = new D.SupplementalFont() { Script = "Mong", Typeface = "Mongolian Baiti" };
            D.SupplementalFont supplementalFont75 = new D.SupplementalFont() { Script = "Viet", Typeface = "Arial" };
            D.SupplementalFont supplementalFont76 = new D.SupplementalFont() { Script = "Uigh", Typeface = "Microsoft Uighur" };
            D.SupplementalFont supplementalFont77 = new D.SupplementalFont() { Script = "Geor", Typeface = "Sylfaen" };
            D.SupplementalFont supplementalFont78 = new D.SupplementalFont() { Script = "Armn", Typeface = "Arial" };
            D.SupplementalFont supplementalFont79 = new D.SupplementalFont() { Script = "Bugi", Typeface = "Leelawadee UI" };
            D.SupplementalFont supplementalFont80 = new D.SupplementalFont() { Script = "Bopo", Typeface = "Microsoft JhengHei" };
            D.SupplementalFont supplementalFont81 = new D.SupplementalFont() { Script = "Java", Typeface = "Javanese Text" };
            D.SupplementalFont supplementalFont82 = new D.SupplementalFont() { Script = "Lisu", Typeface = "Segoe UI" };
            D.SupplementalFont supplementalFont83 = new D.SupplementalFont() { Script = "Mymr", Typeface = "Myanmar Text" };
            D.SupplementalFont supplementalFont84 = new D.SupplementalFont() { Script = "Nkoo", Typeface = "Ebrima" };
            D.SupplementalFont supplementalFont85 = new D.SupplementalFont() { Script = "Olck", Typeface = "Nirmala UI" };
            D.SupplementalFont supplementalFont86 = new D.SupplementalFont() { Script = "Osma", Typeface = "Ebrima" };
            D.SupplementalFont supplementalFont87 = new D.SupplementalFont() { Script = "Phag", Typeface = "Phagspa" };
            D.SupplementalFont supplementalFont88 = new D.SupplementalFont() { Script = "Syrn", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont89 = new D.SupplementalFont() { Script = "Syrj", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont90 = new D.SupplementalFont() { Script = "Syre", Typeface = "Estrangelo Edessa" };
            D.SupplementalFont supplementalFont91 = new D.SupplementalFont() { Script = "Sora", Typeface = "Nirmala UI" };
            D.SupplementalFont supplementalFont92 = new D.SupplementalFont() { Script = "Tale", Typeface = "Microsoft Tai Le" };
            D.SupplementalFont supplementalFont93 = new D.SupplementalFont() { Script = "Talu", Typeface = "Microsoft New Tai Lue" };
            D.SupplementalFont supplementalFont94 = new D.SupplementalFont() { Script = "Tfng", Typeface = "Ebrima" };

            // Same ordering rule as the major collection: Latin, east-asian and complex-script
            // first, then the supplemental fonts.
            minorFont1.Append(latinFont2);
            minorFont1.Append(eastAsianFont2);
            minorFont1.Append(complexScriptFont2);
            minorFont1.Append(supplementalFont48);
            minorFont1.Append(supplementalFont49);
            minorFont1.Append(supplementalFont50);
            minorFont1.Append(supplementalFont51);
            minorFont1.Append(supplementalFont52);
            minorFont1.Append(supplementalFont53);
            minorFont1.Append(supplementalFont54);
            minorFont1.Append(supplementalFont55);
            minorFont1.Append(supplementalFont56);
            minorFont1.Append(supplementalFont57);
            minorFont1.Append(supplementalFont58);
            minorFont1.Append(supplementalFont59);
            minorFont1.Append(supplementalFont60);
            minorFont1.Append(supplementalFont61);
            minorFont1.Append(supplementalFont62);
            minorFont1.Append(supplementalFont63);
            minorFont1.Append(supplementalFont64);
            minorFont1.Append(supplementalFont65);
            minorFont1.Append(supplementalFont66);
            minorFont1.Append(supplementalFont67);
            minorFont1.Append(supplementalFont68);
            minorFont1.Append(supplementalFont69);
            minorFont1.Append(supplementalFont70);
            minorFont1.Append(supplementalFont71);
            minorFont1.Append(supplementalFont72);
            minorFont1.Append(supplementalFont73);
            minorFont1.Append(supplementalFont74);
            minorFont1.Append(supplementalFont75);
            minorFont1.Append(supplementalFont76);
            minorFont1.Append(supplementalFont77);
            minorFont1.Append(supplementalFont78);
            minorFont1.Append(supplementalFont79);
            minorFont1.Append(supplementalFont80);
            minorFont1.Append(supplementalFont81);
            minorFont1.Append(supplementalFont82);
            minorFont1.Append(supplementalFont83);
            minorFont1.Append(supplementalFont84);
            minorFont1.Append(supplementalFont85);
            minorFont1.Append(supplementalFont86);
            minorFont1.Append(supplementalFont87);
            minorFont1.Append(supplementalFont88);
            minorFont1.Append(supplementalFont89);
            minorFont1.Append(supplementalFont90);
            minorFont1.Append(supplementalFont91);
            minorFont1.Append(supplementalFont92);
            minorFont1.Append(supplementalFont93);
            minorFont1.Append(supplementalFont94);

            // The schema requires the major collection before the minor one inside the font
            // scheme.
            fontScheme1.Append(majorFont1);
            fontScheme1.Append(minorFont1);

            // The format scheme is the style matrix: lists of fills, lines, effects and background
            // fills, whose entries are referenced by position from elsewhere. The schema requires
            // at least three entries in each list, so removing one makes the part invalid.
            D.FormatScheme formatScheme1 = new D.FormatScheme() { Name = "Office" };

            D.FillStyleList fillStyleList1 = new D.FillStyleList();

            // The first fill is a solid fill of the placeholder color (phClr). No color is fixed
            // here; the color supplied by whatever object references this style is substituted in,
            // which is why every SchemeColor in the style matrix uses PhColor.
            D.SolidFill solidFill1 = new D.SolidFill();
            D.SchemeColor schemeColor1 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };

            solidFill1.Append(schemeColor1);

            // The second fill is a three-stop gradient. RotateWithShape makes the gradient turn
            // together with a rotated shape instead of staying aligned to the page.
            D.GradientFill gradientFill1 = new D.GradientFill() { RotateWithShape = true };

            D.GradientStopList gradientStopList1 = new D.GradientStopList();

            // Gradient stop positions are in thousandths of a percent, so 0, 50000 and 100000 mark
            // the start, middle and end of the gradient.
            D.GradientStop gradientStop1 = new D.GradientStop() { Position = 0 };

            D.SchemeColor schemeColor2 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            // Color transforms also use thousandths of a percent and are applied to the
            // placeholder color in the order they are appended. For this stop: luminance × 110%,
            // then saturation × 105%, then a 67% tint, which lightens the result toward white.
            D.LuminanceModulation luminanceModulation1 = new D.LuminanceModulation() { Val = 110000 };
            D.SaturationModulation saturationModulation1 = new D.SaturationModulation() { Val = 105000 };
            D.Tint tint1 = new D.Tint() { Val = 67000 };

            schemeColor2.Append(luminanceModulation1);
            schemeColor2.Append(saturationModulation1);
            schemeColor2.Append(tint1);

            gradientStop1.Append(schemeColor2);

            D.GradientStop gradientStop2 = new D.GradientStop() { Position = 50000 };

            D.SchemeColor schemeColor3 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.LuminanceModulation luminanceModulation2 = new D.LuminanceModulation() { Val = 105000 };
            D.SaturationModulation saturationModulation2 = new D.SaturationModulation() { Val = 103000 };
            D.Tint tint2 = new D.Tint() { Val = 73000 };

            schemeColor3.Append(luminanceModulation2);
            schemeColor3.Append(saturationModulation2);
            schemeColor3.Append(tint2);

            gradientStop2.Append(schemeColor3);

            D.GradientStop gradientStop3 = new D.GradientStop() { Position = 100000 };

            D.SchemeColor schemeColor4 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.LuminanceModulation luminanceModulation3 = new D.LuminanceModulation() { Val = 105000 };
            D.SaturationModulation saturationModulation3 = new D.SaturationModulation() { Val = 109000 };
            D.Tint tint3 = new D.Tint() { Val = 81000 };

            schemeColor4.Append(luminanceModulation3);
            schemeColor4.Append(saturationModulation3);
            schemeColor4.Append(tint3);

            gradientStop3.Append(schemeColor4);

            gradientStopList1.Append(gradientStop1);
            gradientStopList1.Append(gradientStop2);
            gradientStopList1.Append(gradientStop3);
            // Angle is in 60,000ths of a degree, so 5400000 / 60000 = 90°, giving a vertical
            // gradient. Scaled = false keeps that angle as given rather than adjusting it to the
            // shape's aspect ratio.
            D.LinearGradientFill linearGradientFill1 = new D.LinearGradientFill() { Angle = 5400000, Scaled = false };

            // Inside a gradient fill the stop list must come before the linear direction element.
            gradientFill1.Append(gradientStopList1);
            gradientFill1.Append(linearGradientFill1);

            // The third fill repeats the gradient layout in a darker variant. Its later stops use
            // Shade, which darkens toward black, instead of Tint.
            D.GradientFill gradientFill2 = new D.GradientFill() { RotateWithShape = true };

            D.GradientStopList gradientStopList2 = new D.GradientStopList();

            D.GradientStop gradientStop4 = new D.GradientStop() { Position = 0 };

            D.SchemeColor schemeColor5 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.SaturationModulation saturationModulation4 = new D.SaturationModulation() { Val = 103000 };
            D.LuminanceModulation luminanceModulation4 = new D.LuminanceModulation() { Val = 102000 };
            D.Tint tint4 = new D.Tint() { Val = 94000 };

            // Here saturation is appended before luminance, the reverse of the first gradient.
            // Keep the order as written, since transforms are applied in sequence.
            schemeColor5.Append(saturationModulation4);
            schemeColor5.Append(luminanceModulation4);
            schemeColor5.Append(tint4);

            gradientStop4.Append(schemeColor5);

            D.GradientStop gradientStop5 = new D.GradientStop() { Position = 50000 };

            D.SchemeColor schemeColor6 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.SaturationModulation saturationModulation5 = new D.SaturationModulation() { Val = 110000 };
            D.LuminanceModulation luminanceModulation5 = new D.LuminanceModulation() { Val = 100000 };
            // A shade of 100000 is 100%, so the middle stop gets no darkening from it; only the
            // end stop's 78% shade darkens the color noticeably.
            D.Shade shade1 = new D.Shade() { Val = 100000 };

            schemeColor6.Append(saturationModulation5);
            schemeColor6.Append(luminanceModulation5);
            schemeColor6.Append(shade1);

            gradientStop5.Append(schemeColor6);

            D.GradientStop gradientStop6 = new D.GradientStop() { Position = 100000 };

            D.SchemeColor schemeColor7 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.LuminanceModulation luminanceModulation6 = new D.LuminanceModulation() { Val = 99000 };
            D.SaturationModulation saturationModulation6 = new D.SaturationModulation() { Val = 120000 };
            D.Shade shade2 = new D.Shade() { Val = 78000 };

            schemeColor7.Append(luminanceModulation6);
            schemeColor7.Append(saturationModulation6);
            schemeColor7.Append(shade2);

            gradientStop6.Append(schemeColor7);

            gradientStopList2.Append(gradientStop4);
            gradientStopList2.Append(gradientStop5);
            gradientStopList2.Append(gradientStop6);
            D.LinearGradientFill linearGradientFill2 = new D.LinearGradientFill() { Angle = 5400000, Scaled = false };

            gradientFill2.Append(gradientStopList2);
            gradientFill2.Append(linearGradientFill2);

            // Append order fixes each fill's position in the list: solid first, light gradient
            // second, dark gradient third.
            fillStyleList1.Append(solidFill1);
            fillStyleList1.Append(gradientFill1);
            fillStyleList1.Append(gradientFill2);

            // The line styles are three solid outlines that differ only in width. Widths are in
            // EMUs at 12700 per point: 6350 = 0.5 pt, 12700 = 1 pt, 19050 = 1.5 pt.
            D.LineStyleList lineStyleList1 = new D.LineStyleList();

            // Flat caps, a single (not compound) line, and a stroke centered on the shape's path.
            D.Outline outline1 = new D.Outline() { Width = 6350, CapType = D.LineCapValues.Flat, CompoundLineType = D.CompoundLineValues.Single, Alignment = D.PenAlignmentValues.Center };

            D.SolidFill solidFill2 = new D.SolidFill();
            D.SchemeColor schemeColor8 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };

            solidFill2.Append(schemeColor8);
            D.PresetDash presetDash1 = new D.PresetDash() { Val = D.PresetLineDashValues.Solid };
            // A miter join whose limit is in thousandths of a percent: 800000 = 800% of the line
            // width, past which the corner is no longer drawn as a sharp miter.
            D.Miter miter1 = new D.Miter() { Limit = 800000 };

            // Inside an outline the fill must precede the dash, and the dash must precede the join
            // element, matching this append order.
            outline1.Append(solidFill2);
            outline1.Append(presetDash1);
            outline1.Append(miter1);

            D.Outline outline2 = new D.Outline() { Width = 12700, CapType = D.LineCapValues.Flat, CompoundLineType = D.CompoundLineValues.Single, Alignment = D.PenAlignmentValues.Center };

            D.SolidFill solidFill3 = new D.SolidFill();
            D.SchemeColor schemeColor9 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };

            solidFill3.Append(schemeColor9);
            D.PresetDash presetDash2 = new D.PresetDash() { Val = D.PresetLineDashValues.Solid };
            D.Miter miter2 = new D.Miter() { Limit = 800000 };

            outline2.Append(solidFill3);
            outline2.Append(presetDash2);
            outline2.Append(miter2);

            D.Outline outline3 = new D.Outline() { Width = 19050, CapType = D.LineCapValues.Flat, CompoundLineType = D.CompoundLineValues.Single, Alignment = D.PenAlignmentValues.Center };

            D.SolidFill solidFill4 = new D.SolidFill();
            D.SchemeColor schemeColor10 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };

            solidFill4.Append(schemeColor10);
            D.PresetDash presetDash3 = new D.PresetDash() { Val = D.PresetLineDashValues.Solid };
            D.Miter miter3 = new D.Miter() { Limit = 800000 };

            outline3.Append(solidFill4);
            outline3.Append(presetDash3);
            outline3.Append(miter3);

            lineStyleList1.Append(outline1);
            lineStyleList1.Append(outline2);
            lineStyleList1.Append(outline3);

            // The three effect styles go from no effect to a drop shadow.
            D.EffectStyleList effectStyleList1 = new D.EffectStyleList();

            D.EffectStyle effectStyle1 = new D.EffectStyle();
            // An effect style must contain an effect list, so the first two styles keep an empty
            // list, which means "no effect", rather than omitting the child.
            D.EffectList effectList1 = new D.EffectList();

            effectStyle1.Append(effectList1);

            D.EffectStyle effectStyle2 = new D.EffectStyle();
            D.EffectList effectList2 = new D.EffectList();

            effectStyle2.Append(effectList2);

            D.EffectStyle effectStyle3 = new D.EffectStyle();

            D.EffectList effectList3 = new D.EffectList();

            // The third style casts an outer shadow. Blur 57150 EMU = 4.5 pt; distance 19050 EMU =
            // 1.5 pt; direction 5400000 / 60000 = 90°, which points straight down. RotateWithShape
            // = false keeps the shadow falling downward even when the shape is rotated.
            D.OuterShadow outerShadow1 = new D.OuterShadow() { BlurRadius = 57150L, Distance = 19050L, Direction = 5400000, Alignment = D.RectangleAlignmentValues.Center, RotateWithShape = false };

            // The shadow color is black with alpha 63000, meaning 63% opacity, so the content
            // underneath still shows through.
            D.RgbColorModelHex rgbColorModelHex11 = new D.RgbColorModelHex() { Val = "000000" };
            D.Alpha alpha1 = new D.Alpha() { Val = 63000 };

            rgbColorModelHex11.Append(alpha1);

            outerShadow1.Append(rgbColorModelHex11);

            effectList3.Append(outerShadow1);

            effectStyle3.Append(effectList3);

            effectStyleList1.Append(effectStyle1);
            effectStyleList1.Append(effectStyle2);
            effectStyleList1.Append(effectStyle3);

            // Background fills form a separate list from the ordinary fills above, but follow the
            // same rules: at least three entries, all built on the placeholder color.
            D.BackgroundFillStyleList backgroundFillStyleList1 = new D.BackgroundFillStyleList();

            D.SolidFill solidFill5 = new D.SolidFill();
            D.SchemeColor schemeColor11 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };

            solidFill5.Append(schemeColor11);

            // The second background fill lightens the placeholder with a 95% tint, then raises
            // saturation to 170% so the pale color does not turn gray.
            D.SolidFill solidFill6 = new D.SolidFill();
            D.SchemeColor schemeColor12 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.Tint tint5 = new D.Tint() { Val = 95000 };
            D.SaturationModulation saturationModulation7 = new D.SaturationModulation() { Val = 170000 };

            schemeColor12.Append(tint5);
            schemeColor12.Append(saturationModulation7);

            solidFill6.Append(schemeColor12);

            // The third background fill is a vertical gradient. Its first two stops combine tint,
            // saturation, shade and luminance transforms, while the end stop uses only a 63% shade
            // plus saturation, giving the darkest edge of any fill in this theme.
            D.GradientFill gradientFill3 = new D.GradientFill() { RotateWithShape = true };

            D.GradientStopList gradientStopList3 = new D.GradientStopList();

            D.GradientStop gradientStop7 = new D.GradientStop() { Position = 0 };

            D.SchemeColor schemeColor13 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.Tint tint6 = new D.Tint() { Val = 93000 };
            D.SaturationModulation saturationModulation8 = new D.SaturationModulation() { Val = 150000 };
            D.Shade shade3 = new D.Shade() { Val = 98000 };
            D.LuminanceModulation luminanceModulation7 = new D.LuminanceModulation() { Val = 102000 };

            schemeColor13.Append(tint6);
            schemeColor13.Append(saturationModulation8);
            schemeColor13.Append(shade3);
            schemeColor13.Append(luminanceModulation7);

            gradientStop7.Append(schemeColor13);

            D.GradientStop gradientStop8 = new D.GradientStop() { Position = 50000 };

            D.SchemeColor schemeColor14 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.Tint tint7 = new D.Tint() { Val = 98000 };
            D.SaturationModulation saturationModulation9 = new D.SaturationModulation() { Val = 130000 };
            D.Shade shade4 = new D.Shade() { Val = 90000 };
            D.LuminanceModulation luminanceModulation8 = new D.LuminanceModulation() { Val = 103000 };

            schemeColor14.Append(tint7);
            schemeColor14.Append(saturationModulation9);
            schemeColor14.Append(shade4);
            schemeColor14.Append(luminanceModulation8);

            gradientStop8.Append(schemeColor14);

            D.GradientStop gradientStop9 = new D.GradientStop() { Position = 100000 };

            D.SchemeColor schemeColor15 = new D.SchemeColor() { Val = D.SchemeColorValues.PhColor };
            D.Shade shade5 = new D.Shade() { Val = 63000 };
            D.SaturationModulation saturationModulation10 = new D.SaturationModulation() { Val = 120000 };

            schemeColor15.Append(shade5);
            schemeColor15.Append(saturationModulation10);

            gradientStop9.Append(schemeColor15);

            gradientStopList3.Append(gradientStop7);
            gradientStopList3.Append(gradientStop8);
            gradientStopList3.Append(gradientStop9);
            D.LinearGradientFill linearGradientFill3 = new D.LinearGradientFill() { Angle = 5400000, Scaled = false };

            gradientFill3.Append(gradientStopList3);
            gradientFill3.Append(linearGradientFill3);

            backgroundFillStyleList1.Append(solidFill5);
            backgroundFillStyleList1.Append(solidFill6);
            backgroundFillStyleList1.Append(gradientFill3);

            // Required format-scheme order: fills, lines, effects, background fills. Each list is
            // appended only after all of its entries exist.
            formatScheme1.Append(fillStyleList1);
            formatScheme1.Append(lineStyleList1);
            formatScheme1.Append(effectStyleList1);
            formatScheme1.Append(backgroundFillStyleList1);

            // ThemeElements is assembled only now, once all three schemes are complete, in the
            // order color, font, format.
            themeElements1.Append(colorScheme1);
            themeElements1.Append(fontScheme1);
            themeElements1.Append(formatScheme1);
            // Both elements are appended empty, so the theme defines no object defaults and no
            // alternate color schemes.
            D.ObjectDefaults objectDefaults1 = new D.ObjectDefaults();
            D.ExtraColorSchemeList extraColorSchemeList1 = new D.ExtraColorSchemeList();

            D.ExtensionList extensionList1 = new D.ExtensionList();
            // The extension is identified by its Uri attribute. Readers that do not recognize a
            // Uri skip the whole extension, so its content does not affect the rest of the theme.
            D.Extension extension2 = new D.Extension() { Uri = "{05A4C25C-085E-4340-85A3-A5531E510DB2}" };
            // The extension content is built from a literal XML string as an untyped element, with
            // its own namespace declared inline. The string must stay a single well-formed element
            // for this call to produce it.
            OpenXmlUnknownElement openXmlUnknownElement1 = OpenXmlUnknownElement.CreateOpenXmlUnknownElement("<thm15:themeFamily xmlns:thm15=\"http://schemas.microsoft.com/office/thememl/2012/main\" name=\"Office Theme\" id=\"{62F939B6-93AF-4DB8-9C6B-D6C7DFDC589F}\" vid=\"{4A3C46E8-61CC-4603-A589-7422A47A8E4A}\" />");

            extension2.Append(openXmlUnknownElement1);

            extensionList1.Append(extension2);

            // Required root child order is themeElements, objectDefaults, extraClrSchemeLst,
            // extLst; the extension list has to remain last.
            theme1.Append(themeElements1);
            theme1.Append(objectDefaults1);
            theme1.Append(extraColorSchemeList1);
            theme1.Append(extensionList1);

            // Assigning the root attaches the fully built tree to the part in one step, so the
            // part never holds a half-built theme. Calling the method again replaces the part's
            // theme with a new, identical tree.
            themePart1.Theme = theme1;
        }
    }
}
