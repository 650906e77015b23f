/*
 * Builds a fixed catalogue of named exposure limit curves and offers it as a string parameter
 * whose allowed values are the curve names. The constructor calls the static factories in a set
 * order and stores the series they return in _standardSeries. It copies their names into
 * PredefinedValues and then selects the first curve by name. Setting ValueAsString looks the name
 * up in that list and records its position in _selectedIndex, and Selected uses that position to
 * return the matching series, or null when nothing matched. Both the list and the index are data
 * members, so a deserialized instance carries its own curves and selection.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;


namespace Elvadex.MeasurementLogic.Parameters
{
    /// <summary>
    /// Both serialization attributes are applied. The two DataMember fields are the state persisted
    /// on top of the base parameter. Serializers driven by these attributes restore objects without
    /// running the parameterless constructor, so after deserialization ValueAsString and Selected
    /// work against the restored _standardSeries rather than a freshly built one.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class ICNIRPParameter : StringParameter
    {
// ---------------------------------------------------------------------

        public ICNIRPParameter()
        {
            name = "Exposure Standard";

            // The order of these Add calls fixes each curve's index, which is also its position in
            // PredefinedValues and the number stored in _selectedIndex. Inserting or reordering
            // entries changes which index a given name maps to in new instances.
            _standardSeries = new List<FrequencyFieldStrengthDataSeries>();
            _standardSeries.Add(Create_E_ICNIRP_1998_Occ());
            _standardSeries.Add(Create_B_ICNIRP_1998_Occ());
            _standardSeries.Add(Create_E_ICNIRP_1998_GenPub());
            _standardSeries.Add(Create_B_ICNIRP_1998_GenPub());
            // The EN 50366, IEC 62233 and IEC 62311 entries reuse the 1998 occupational data under
            // other names. Each factory call builds a separate series object, so renaming one copy
            // leaves the 1998 entries untouched.
            _standardSeries.Add(Create_E_EN50366());
            _standardSeries.Add(Create_B_EN50366());
            _standardSeries.Add(Create_E_IEC62233());
            _standardSeries.Add(Create_B_IEC62233());
            _standardSeries.Add(Create_E_IEC62311());
            _standardSeries.Add(Create_B_IEC62311());
            _standardSeries.Add(Create_E_ICNIRP_2010_Occ());
            _standardSeries.Add(Create_B_ICNIRP_2010_Occ());
            _standardSeries.Add(Create_E_ICNIRP_2010_GenPub());
            _standardSeries.Add(Create_B_ICNIRP_2010_GenPub());
            _standardSeries.Add(Create_E_ICNIRP_2020_Occ());
            _standardSeries.Add(Create_H_ICNIRP_2020_Occ());
            _standardSeries.Add(Create_E_ICNIRP_2020_GenPub());
            _standardSeries.Add(Create_H_ICNIRP_2020_GenPub());
            _standardSeries.Add(Create_S_ICNIRP_2020_Occ());
            _standardSeries.Add(Create_S_ICNIRP_2020_GenPub());
            _standardSeries.Add(Create_E_BGV_B11_Exp1());
            _standardSeries.Add(Create_H_BGV_B11_Exp1());
            _standardSeries.Add(Create_E_BGV_B11_Exp2());
            _standardSeries.Add(Create_H_BGV_B11_Exp2());
            _standardSeries.Add(Create_E_BGV_B11_2hd());
            _standardSeries.Add(Create_H_BGV_B11_2hd());
            _standardSeries.Add(Create_B_2013_35_EU_Low_ALs());
            _standardSeries.Add(Create_B_2013_35_EU_High_ALs());
            _standardSeries.Add(Create_B_2013_35_EU_Limbs_ALs());
            _standardSeries.Add(Create_B_EMFV_2016_Low_ALs());
            _standardSeries.Add(Create_B_EMFV_2016_High_ALs());
            _standardSeries.Add(Create_B_EMFV_2016_Limbs_ALs());

            // Names are collected in list order, so the i-th predefined value is always the name
            // of _standardSeries[i], which is what lets the setter turn a chosen name back into an
            // index.
            List<string> values = new List<string>();
            foreach (FrequencyFieldStrengthDataSeries series in _standardSeries)
            {
                values.Add(series.Name);
            }

            PredefinedValues = values.ToArray();

            // This must come after _standardSeries is filled, because the overridden setter
            // searches that list. The first name is found at index 0, so a new instance starts
            // with Selected returning the first E curve.
            ValueAsString = _standardSeries[0].Name;
        }

// ---------------------------------------------------------------------

        [DataMember]
        private List<FrequencyFieldStrengthDataSeries> _standardSeries;

// ---------------------------------------------------------------------

        [DataMember]
        private int _selectedIndex;

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_ICNIRP_1998_Occ()
        {
            // Each factory creates a new series, sets its two units and adds points whose keys
            // rise from first to last. Two neighbouring points with the same value form a flat
            // stretch. Here 20000 holds from 1 to 25 and 610 from 820 to 1000000, then the value
            // drops to 61 and later rises to 137. The drop fits a falling curve: 20000 × 25 =
            // 500000, and 500000 / 820 ≈ 610.
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E ICNIRP 1998 Occ.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Vperm;

            series.Add(1, 20000);
            series.Add(25, 20000);
            series.Add(820, 610);
            series.Add(1000000, 610);
            series.Add(10000000, 61);
            series.Add(400000000, 61);
            series.Add(2000000000, 137);
            // 300000000000 is too large for int, so C# types this literal as long; other factories
            // write the same key with an explicit L suffix, which gives the same type.
            series.Add(300000000000, 137);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_ICNIRP_1998_Occ()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B ICNIRP 1998 Occ.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.uT;

            // The values here are in the series' uT unit. Between keys 1 and 8 the value falls
            // with the square of the key: 200000 / 8² = 3125. Fractional limits use the m suffix
            // because they are decimal literals.
            series.Add(1, 200000);
            series.Add(8, 3125);
            series.Add(820, 30.7m);
            series.Add(65000, 30.7m);
            series.Add(10000000, 0.2m);
            series.Add(400000000, 0.2m);
            series.Add(2000000000, 0.45m);
            series.Add(300000000000, 0.45m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_ICNIRP_1998_GenPub()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E ICNIRP 1998 Gen.Pub.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Vperm;

            // This is the same shape as the occupational E curve, with lower values and the corner
            // moved to key 3000. The flat 87 stretch runs to 1000000.
            series.Add(1, 10000);
            series.Add(25, 10000);
            series.Add(3000, 87);
            series.Add(1000000, 87);
            series.Add(10000000, 28);
            series.Add(400000000, 28);
            series.Add(2000000000, 61);
            series.Add(300000000000, 61);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_ICNIRP_1998_GenPub()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B ICNIRP 1998 Gen.Pub.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.uT;

            // 40000 / 8² = 625, the same square-law fall as the occupational B curve.
            series.Add(1, 40000);
            series.Add(8, 625);
            series.Add(800, 6.25m);
            series.Add(150000, 6.25m);
            series.Add(10000000, 0.092m);
            series.Add(400000000, 0.092m);
            series.Add(2000000000, 0.2m);
            series.Add(300000000000, 0.2m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_EN50366()
        {
            // This series is a fresh copy of the 1998 occupational B data with only its name
            // changed. Changing the 1998 factory therefore changes this curve and the other two B
            // copies as well.
            FrequencyFieldStrengthDataSeries series = Create_B_ICNIRP_1998_Occ();

            series.Name = "B EN 50366";

            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_IEC62233()
        {
            FrequencyFieldStrengthDataSeries series = Create_B_ICNIRP_1998_Occ();
            series.Name = "B IEC 62233";
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_IEC62311()
        {
            FrequencyFieldStrengthDataSeries series = Create_B_ICNIRP_1998_Occ();
            series.Name = "B IEC 62311";
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_EN50366()
        {
            // The three E copies follow the same pattern and depend on Create_E_ICNIRP_1998_Occ
            // for all of their points.
            FrequencyFieldStrengthDataSeries series = Create_E_ICNIRP_1998_Occ();
            series.Name = "E EN 50366";
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_IEC62233()
        {
            FrequencyFieldStrengthDataSeries series = Create_E_ICNIRP_1998_Occ();
            series.Name = "E IEC 62233";
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_IEC62311()
        {
            FrequencyFieldStrengthDataSeries series = Create_E_ICNIRP_1998_Occ();
            series.Name = "E IEC 62311";
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_ICNIRP_2010_Occ()
        {
            // This series uses kVperm, so the same kind of limit is written as 20 instead of
            // 20000. Between keys 25 and 3000 the value falls inversely with the key: 20 × 25 /
            // 3000 ≈ 0.17.
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E ICNIRP 2010 Occ.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.kVperm;

            series.Add(1, 20);
            series.Add(25, 20);
            series.Add(3000, 0.17m);
            series.Add(10000000, 0.17m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_ICNIRP_2010_Occ()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B ICNIRP 2010 Occ.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.T;

            // The values are in tesla. They fall with the square of the key up to key 8 (0.2 / 64
            // = 0.003125). They then fall inversely up to key 25 (0.003125 × 8 / 25 = 0.001), stay
            // flat, and fall inversely again (0.001 × 300 / 3000 = 0.0001).
            series.Add(1, 0.2m);
            series.Add(8, 0.003125m);
            series.Add(25, 0.001m);
            series.Add(300, 0.001m);
            series.Add(3000, 0.0001m);
            series.Add(10000000, 0.0001m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_ICNIRP_2010_GenPub()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E ICNIRP 2010 Gen. Pub.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.kVperm;

            // The flat 5 ends at key 50 rather than 25. The inverse fall gives 5 × 50 / 3000 ≈
            // 0.083.
            series.Add(1, 5);
            series.Add(50, 5);
            series.Add(3000, 0.083m);
            series.Add(10000000, 0.083m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_ICNIRP_2010_GenPub()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B ICNIRP 2010 Gen. Pub.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.T;

            // 0.04 / 8² = 0.000625 and 0.000625 × 8 / 25 = 0.0002. The flat stretch ends at 400,
            // and 0.0002 × 400 / 3000 ≈ 0.000027.
            series.Add(1, 0.04m);
            series.Add(8, 0.000625m);
            series.Add(25, 0.0002m);
            series.Add(400, 0.0002m);
            series.Add(3000, 0.000027m);
            series.Add(10000000, 0.000027m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_ICNIRP_2020_GenPub()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E ICNIRP 2020 Gen. Pub.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Vperm;

            // The first point is computed from the formula 300 / f^0.7 at 0.1 MHz, which gives
            // about 1500 V/m. At 30 MHz the same formula gives about 27.7 V/m, the flat value
            // that starts at the next point, so the curve is continuous there.
            series.Add(100000, System.Convert.ToDecimal(300 / System.Math.Pow(0.1, 0.7)));
            series.Add(30000000, 27.7m);
            series.Add(400000000, 27.7m);
            // 1.375 × √2000 ≈ 1.375 × 44.72 ≈ 61.5. Math.Pow works in double, so Convert.ToDecimal
            // turns the result into the decimal that Add receives. The curve ends at this key,
            // while the S curves carry on flat to 300000000000.
            series.Add(2000000000, System.Convert.ToDecimal(1.375 * System.Math.Pow(2000, 0.5)));
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_H_ICNIRP_2020_GenPub()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("H ICNIRP 2020 Gen. Pub.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Aperm;

            // The H curves start at the same key 100000 as the E curves. The start value 22 and
            // the flat 0.073 are entered as literals in the series' Aperm unit rather than
            // computed.
            series.Add(100000, 22);
            series.Add(30000000, 0.073m);
            series.Add(400000000, 0.073m);
            // 0.0037 × √2000 ≈ 0.165, the last point of this curve.
            series.Add(2000000000, System.Convert.ToDecimal(0.0037 * System.Math.Pow(2000, 0.5)));
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_S_ICNIRP_2020_GenPub()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("S ICNIRP 2020 Gen. Pub.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Wperm2;

            // The power density curves begin at key 30000000, so they have no points in the lower
            // range that the E and H curves cover. In the public version the value steps up from 2
            // to 10.
            series.Add(30000000, 2);
            series.Add(400000000, 2);
            series.Add(2000000000, 10);
            series.Add(300000000000, 10);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_S_ICNIRP_2020_Occ()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("S ICNIRP 2020 Occ.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Wperm2;

            // This has the same keys as the public power density curve, with every value five
            // times larger: 10 and 50 against 2 and 10.
            series.Add(30000000, 10);
            series.Add(400000000, 10);
            series.Add(2000000000, 50);
            series.Add(300000000000, 50);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_ICNIRP_2020_Occ()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E ICNIRP 2020 Occ.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Vperm;

            // 660 / 0.1^0.7 is about 3300 V/m; at 30 MHz the formula gives about 61 V/m, which
            // joins the flat 61 V/m stretch that follows.
            series.Add(100000, System.Convert.ToDecimal(660 / System.Math.Pow(0.1, 0.7)));
            series.Add(30000000, 61);
            series.Add(400000000, 61);
            // 3 × √2000 ≈ 134.2, the end point of the occupational E curve.
            series.Add(2000000000, System.Convert.ToDecimal(3 * System.Math.Pow(2000, 0.5)));
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_H_ICNIRP_2020_Occ()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("H ICNIRP 2020 Occ.");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Aperm;

            series.Add(100000, 49);
            series.Add(30000000, 0.16m);
            series.Add(400000000, 0.16m);
            // 0.008 × √2000 ≈ 0.358.
            series.Add(2000000000, System.Convert.ToDecimal(0.008 * System.Math.Pow(2000, 0.5)));
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_BGV_B11_Exp1()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E BGV B11 Exp 1");
            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Vperm;

            // The limit is written in kV/m and converted to the series' V/m unit through
            // FieldStrengthMagnitude, so 30 kV/m becomes 30000 V/m. The stored value must match
            // AmplitudeUnit because the series keeps a single unit for all of its points.
            decimal value = System.Convert.ToDecimal(new FieldStrengthMagnitude(30, FieldStrengthUnit.kVperm).GetValue(FieldStrengthUnit.Vperm));

            series.Add(1, value);
            series.Add(35.53m, value);

            // 1.066 kV/m converts to 1066 V/m. This is the same value that is written directly as
            // the literal at key 576000, so the stretch from 1000 to 576000 is flat.
            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(1.066m, FieldStrengthUnit.kVperm).GetValue(FieldStrengthUnit.Vperm));

            series.Add(1000, value);
            series.Add(29000, value);
            series.Add(91000, value);

            series.Add(576000, 1066);
            // After the drop the curve is flat at 61.4 between keys 10000000 and 400000000. It
            // then rises to 137.3, which holds to the last key.
            series.Add(10000000, 61.4m);
            series.Add(400000000, 61.4m);
            series.Add(2000000000, 137.3m);
            series.Add(300000000000L, 137.3m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_H_BGV_B11_Exp1()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("H BGV B11 Exp 1");
            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Aperm;

            // 67.9 kA/m is converted to A/m. 0.0679 kA/m is 67.9 A/m, the flat value from key 1000
            // to key 29000.
            decimal value = System.Convert.ToDecimal(new FieldStrengthMagnitude(67.9m, FieldStrengthUnit.kAperm).GetValue(FieldStrengthUnit.Aperm));
            series.Add(1, value);
            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(0.0679m, FieldStrengthUnit.kAperm).GetValue(FieldStrengthUnit.Aperm));
            series.Add(1000, value);
            series.Add(29000, value);
            // This step converts a flux density given in uT into A/m. It is the only
            // cross-quantity conversion in these factories, so its result depends entirely on how
            // FieldStrengthMagnitude relates the two units.
            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(67.9m, FieldStrengthUnit.uT).GetValue(FieldStrengthUnit.Aperm));
            series.Add(91000, value);

            // Above the converted point the H curve continues with A/m literals: flat 0.163, then
            // flat 0.364 up to the last key.
            series.Add(30000000, 0.163m);
            series.Add(400000000, 0.163m);
            series.Add(2000000000, 0.364m);
            series.Add(300000000000, 0.364m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_BGV_B11_Exp2()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E BGV B11 Exp 2");
            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Vperm;

            decimal value = System.Convert.ToDecimal(new FieldStrengthMagnitude(20, FieldStrengthUnit.kVperm).GetValue(FieldStrengthUnit.Vperm));
            series.Add(1, value);
            series.Add(16.67m, value);
            // 0.3333 kV/m converts to 333.3 V/m. That equals the literal used at keys 91000 and
            // 826000, so the value stays flat from 1000 to 826000.
            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(0.3333m, FieldStrengthUnit.kVperm).GetValue(FieldStrengthUnit.Vperm));

            series.Add(1000, value);
            series.Add(29000, value);
            series.Add(91000, 333.3m);
            series.Add(826000, 333.3m);
            // The flat 27.5 and 61.5 stretches close the curve, with the last key written as a
            // long literal.
            series.Add(10000000, 27.5m);
            series.Add(400000000, 27.5m);
            series.Add(2000000000, 61.5m);
            series.Add(300000000000L, 61.5m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_H_BGV_B11_Exp2()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("H BGV B11 Exp 2");
            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Aperm;

            // 21.22 kA/m at key 1. At keys 1000 and 29000 the value is 0.02122 kA/m, which is
            // 21.22 A/m.
            decimal value = System.Convert.ToDecimal(new FieldStrengthMagnitude(21.22m, FieldStrengthUnit.kAperm).GetValue(FieldStrengthUnit.Aperm));
            series.Add(1, value);

            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(0.02122m, FieldStrengthUnit.kAperm).GetValue(FieldStrengthUnit.Aperm));
            series.Add(1000, value);
            series.Add(29000, value);

            // Like the Exp 1 H curve, this converts a uT limit to A/m. It is followed by the
            // literal 16.8 A/m at key 140000.
            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(21.22m, FieldStrengthUnit.uT).GetValue(FieldStrengthUnit.Aperm));
            series.Add(91000, value);
            series.Add(140000, 16.8m);

            // From key 30000000 onward the values are A/m literals, 0.073 and then 0.163, each
            // flat over two keys.
            series.Add(30000000, 0.073m);
            series.Add(400000000, 0.073m);
            series.Add(2000000000, 0.163m);
            series.Add(300000000000L, 0.163m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_E_BGV_B11_2hd()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("E BGV B11 2h/d");
            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Vperm;

            // 30 kV/m, which is 30000 V/m, holds up to key 66.67. 2 kV/m, which is 2000 V/m, then
            // holds from 1000 to 48500.
            decimal value = System.Convert.ToDecimal(new FieldStrengthMagnitude(30, FieldStrengthUnit.kVperm).GetValue(FieldStrengthUnit.Vperm));

            series.Add(1, value);
            series.Add(66.67m, value);

            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(2, FieldStrengthUnit.kVperm).GetValue(FieldStrengthUnit.Vperm));

            series.Add(1000, value);
            series.Add(29000, value);
            series.Add(48500, value);

            // From 91000 to 576000 the curve is flat at 1066, the same value as the Exp 1 curve.
            // From 10000000 up the points are identical to Exp 1.
            series.Add(91000, 1066);
            series.Add(576000, 1066);

            series.Add(10000000, 61.4m);
            series.Add(400000000, 61.4m);
            series.Add(2000000000, 137.3m);
            series.Add(300000000000L, 137.3m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_H_BGV_B11_2hd()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("H BGV B11 2h/d");
            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.Aperm;

            // 127.3 kA/m at key 1, then 0.1273 kA/m, which is 127.3 A/m, from 1000 to 29000. After
            // that comes the converted 127.3 uT point at key 485000.
            decimal value = System.Convert.ToDecimal(new FieldStrengthMagnitude(127.3m, FieldStrengthUnit.kAperm).GetValue(FieldStrengthUnit.Aperm));
            series.Add(1, value);
            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(0.1273m, FieldStrengthUnit.kAperm).GetValue(FieldStrengthUnit.Aperm));
            series.Add(1000, value);
            series.Add(29000, value);
            value = System.Convert.ToDecimal(new FieldStrengthMagnitude(127.3m, FieldStrengthUnit.uT).GetValue(FieldStrengthUnit.Aperm));
            series.Add(485000, value);

            // These upper points (0.163 and 0.364 A/m) are the same as in the Exp 1 H curve.
            series.Add(30000000, 0.163m);
            series.Add(400000000, 0.163m);
            series.Add(2000000000, 0.364m);
            series.Add(300000000000, 0.364m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_2013_35_EU_Low_ALs()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B 2013/35/EU Low ALs");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.uT;

            // This curve starts like the 1998 occupational B curve (200000 / 8² = 3125). The
            // inverse fall then reaches 1000 at key 25 (3125 × 8 / 25 = 1000), and after the flat
            // stretch 1000 × 300 / 3000 = 100.
            series.Add(1, 200000);
            series.Add(8, 3125);
            series.Add(25, 1000);
            series.Add(300, 1000);
            series.Add(3000, 100);
            series.Add(10000000, 100);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_2013_35_EU_High_ALs()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B 2013/35/EU High ALs");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.uT;

            // There are only two distinct levels here: 300000 / 3000 = 100, so the curve falls
            // inversely with the key from 1 to 3000 and then stays flat.
            series.Add(1, 300000);
            series.Add(3000, 100);
            series.Add(10000000, 100);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_2013_35_EU_Limbs_ALs()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B 2013/35/EU Limbs ALs");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.uT;

            // This is the same shape as the high curve with every value three times larger: 900000
            // / 3000 = 300.
            series.Add(1, 900000);
            series.Add(3000, 300);
            series.Add(10000000, 300);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_EMFV_2016_Low_ALs()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B EMFV 2016 Low ALs");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.T;

            // The values are in tesla. 0.035 / 25 = 0.0014, an inverse fall to key 25, and 0.0014
            // × 300 / 3000 = 0.00014 after the flat stretch.
            series.Add(1, 0.035m);
            series.Add(25, 0.0014m);
            series.Add(300, 0.0014m);
            series.Add(3000, 0.00014m);
            series.Add(10000000, 0.00014m); 
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_EMFV_2016_High_ALs()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B EMFV 2016 High ALs");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.T;

            // 0.42 / 3000 = 0.00014, so this curve meets the low curve at key 3000 and both stay
            // flat at that value.
            series.Add(1, 0.42m);
            series.Add(3000, 0.00014m);
            series.Add(10000000, 0.00014m);
            return (series);
        }

// ---------------------------------------------------------------------

        private static FrequencyFieldStrengthDataSeries Create_B_EMFV_2016_Limbs_ALs()
        {
            FrequencyFieldStrengthDataSeries series = new FrequencyFieldStrengthDataSeries("B EMFV 2016 Limbs ALs");

            series.FrequencyUnit = FrequencyUnit.MHz;
            series.AmplitudeUnit = FieldStrengthUnit.T;

            // Every value here is three times the high curve's: 1.26 / 3000 = 0.00042.
            series.Add(1, 1.26m);
            series.Add(3000, 0.00042m);
            series.Add(10000000, 0.00042m);
            return (series);
        }

// ---------------------------------------------------------------------

        public override string ValueAsString
        {
            get
            {
                return (base.ValueAsString);
            }

            set
            {
                // The base value is stored first, whether or not the name is known, so
                // ValueAsString can hold a name that has no curve. The search below needs
                // _standardSeries to be set already.
                base.ValueAsString = value;

                // This is a linear search with exact, case-sensitive string equality, and the
                // first match wins. The names built in the constructor are all distinct, so at
                // most one entry matches. For example, "B IEC 62233" is found at index 7.
                for (int i = 0; i < _standardSeries.Count; i++)
                {
                    if (_standardSeries[i].Name == value)
                    {
                        _selectedIndex = i;
                        return;
                    }
                }

                // Any name not in the list, including null, leaves the index at -1, which Selected
                // reports as null.
                _selectedIndex = -1;
            }
        }

// ---------------------------------------------------------------------

        public FrequencyFieldStrengthDataSeries Selected
        {
            get
            {
                // -1 is the marker for an unmatched name, so callers of Selected must be prepared
                // for null.
                if (_selectedIndex == -1)
                {
                    return (null);
                }

                // Returns the series held in the catalogue at the stored position, which after
                // construction or a set is always within the list's range.
                return (_standardSeries[_selectedIndex]);
            }
        }

// ---------------------------------------------------------------------
    }
}
