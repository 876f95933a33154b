/*
 * Saves a list of design standards to a plain-text file and loads them back, each through a
 * standard Windows file dialog. The file holds a start marker and a count, then nineteen lines per
 * standard (type number, name and seventeen factor lines), then an end marker. Export picks
 * Eurocode or BS8006 fields for each standard from IsEurocode and IsBS8006, writing 1.0 where a
 * standard has no such factor. Import reads those lines back in the same order, cuts each value
 * out at a fixed character offset and builds BSDesignStandard or EurocodeDesignStandard objects.
 * Both methods report failures in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File = Alphaleonis.Win32.Filesystem.File;

namespace DesignStandards
{
    public class ImportExport
    {
        /// <summary>
        /// Both dialogs use this filter when the caller passes null.
        /// </summary>
        public const string DEFAULT_FILTER = "Slide Design Files (*.sldf)|*.sldf";

        /// <summary>
        /// Does nothing unless the user confirms the save dialog, and File.Create replaces any
        /// existing file of the chosen name. A standard of a Eurocode type is read as
        /// EurocodeDesignStandard and any other as BSDesignStandard, so each entry has to be an
        /// instance of the subclass that matches its DesignType.
        /// </summary>
        public static void ExportDesignStandard( List<DesignStandard> standards, string default_title, string filter = null )
        {
            string fname = "";
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = filter == null ? DEFAULT_FILTER : filter;
            dlg.FileName = default_title;
            dlg.AddExtension = true;
            bool? result = dlg.ShowDialog();
            if ( result == true )
            {
                // Get filename
                fname = dlg.FileName;
                try
                {
                    using ( StreamWriter writer = new StreamWriter( File.Create( fname ) ) )
                    {
                        // Import checks only the first line for this marker, so it has to stay
                        // first.
                        writer.WriteLine( $"design approach start:" );
                        // This count drives the import loop, and entries beyond it are not read
                        // back.
                        writer.WriteLine( $"  num designs: {standards.Count}" );
                        for ( int i = 0; i < standards.Count; ++i )
                        {
                            // The enum's integer value is written, so renumbering
                            // DesignStandardType would change what existing files mean.
                            writer.WriteLine( $"  standard type: {(int)standards[ i ].DesignType}" );
                            // The name is written unquoted and runs to the end of the line; import
                            // takes everything after the prefix and trims surrounding double
                            // quotes. A name containing a line break would shift every later line.
                            writer.WriteLine( $"  name: {standards[ i ].Name}" );
                            // The order of these seventeen lines is fixed, because import reads
                            // them by position and never checks a label. Numbers are formatted
                            // with the current culture, which is also the culture import parses
                            // them with.
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.PERM_FAV )}: {( standards[ i ].IsEurocode ? ( standards[ i ] as EurocodeDesignStandard ).PermanentFavourable : ( standards[ i ] as BSDesignStandard ).ExternalDeadFavourable )}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.VAR_FAV )}: {( standards[ i ].IsEurocode ? ( standards[ i ] as EurocodeDesignStandard ).VariableFavourable : ( standards[ i ] as BSDesignStandard ).ExternalLiveFavourable )}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.PERM_UNFAV )}: {( standards[ i ].IsEurocode ? ( standards[ i ] as EurocodeDesignStandard ).PermanentUnfavourable : ( standards[ i ] as BSDesignStandard ).ExternalDeadUnfavourable )}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.VAR_UNFAV )}: {( standards[ i ].IsEurocode ? ( standards[ i ] as EurocodeDesignStandard ).VariableUnfavourable : ( standards[ i ] as BSDesignStandard ).ExternalLiveUnfavourable )}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.EFF_COH )}: {standards[ i ].EffectiveCohesion}" );
                            // For BS8006 standards this slot carries EffectiveFriction, and import
                            // passes it back as eff_friction.
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.CO_SHEAR_RESISTANCE )}: {( standards[ i ].IsEurocode ? ( standards[ i ] as EurocodeDesignStandard ).CoefficientShearingResistance : ( standards[ i ] as BSDesignStandard ).EffectiveFriction )}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.UNDRAINED_STRENGTH )}: {standards[ i ].UndrainedStrength}" );
                            // Non-Eurocode standards write 1.0 here, and import leaves this slot
                            // out when building a BSDesignStandard.
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.WEIGHT_DENSITY )}: {( standards[ i ].IsEurocode ? ( standards[ i ] as EurocodeDesignStandard ).WeightDensity : 1.0 )}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.MAT_SHEAR_STRENGTH )}: {standards[ i ].MaterialShearStrength}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.EARTH_RESISTANCE )}: {standards[ i ].EarthResistance}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.TENSILE_PLATE_STRENGTH )}: {standards[ i ].TensilePlateStrength}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.SHEAR_STRENGTH )}: {standards[ i ].AnchorageShearStrength}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.COMPRESSIVE_STRENGTH )}: {standards[ i ].CompressiveStrength}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.BOND_STRENGTH )}: {standards[ i ].BondStrength}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eEurocodeRows.SEISMIC_COEFFICIENT )}: {standards[ i ].SeismicCoefficient}" );
                            // The soil factors come last, favourable before unfavourable. Non-BS
                            // standards write 1.0, and import does not pass these values to
                            // EurocodeDesignStandard.
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eBSRows.SOIL_FAV )}: {( standards[ i ].IsBS8006 ? ( standards[ i ] as BSDesignStandard ).SoilFavourable : 1.0 )}" );
                            writer.WriteLine( $"  {LORRAVIA.EnumViewConverter.GetEnumFileLabel( ManageDesignStandards.eBSRows.SOIL_UNFAV )}: {( standards[ i ].IsBS8006 ? ( standards[ i ] as BSDesignStandard ).SoilUnfavourable : 1.0 )}" );
                        }
                        writer.WriteLine( $"design approach end:" );
                        writer.Close();
                    }
                }
                catch ( Exception ex )
                {
                    // The message box is the only report, and the caller receives no result either
                    // way.
                    System.Windows.MessageBox.Show( "Error exporting design standard file.\n" + ex.Message );
                }
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, when the first line lacks the start marker,
        /// or when any exception occurs. Otherwise it returns a list of at most the declared number
        /// of standards.
        /// </summary>
        public static List<DesignStandard> ImportDesignStandards( string defaultExt = null, string filter = null )
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = defaultExt == null ? ".sldf" : defaultExt; // Default file extension
            dlg.Filter = filter == null ? DEFAULT_FILTER : filter; // Filter files by extension
            dlg.Multiselect = false;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if ( result != true )
            {
                return null;
            }

            // Open document
            string filename = dlg.FileName;
            List<DesignStandard> standards = new List<DesignStandard>();
            // Only the header and count lines are checked for null. A truncated or malformed file
            // throws from Substring here, and the catch below reports it and returns null.
            try
            {
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            using ( StreamReader reader = new StreamReader( File.Open( dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) ) )
            {
                string line = reader.ReadLine();
                if ( !line.Contains( "design approach start" ) )
                {
                    // A file whose first line lacks the start marker yields null, the same result
                    // as a cancelled dialog. An empty file makes the first line null and throws;
                    // the catch below reports it and returns null.
                    return null;
                }

                line = reader.ReadLine();
                int n_num_design_standards = 0;
                // If the count does not parse, TryParse sets it to 0 and the loop adds nothing, so
                // an empty list is returned. A line shorter than the prefix makes Substring throw.
                Int32.TryParse( line.Substring( "  num designs: ".Length ), out n_num_design_standards );
                // Moves forward to the first entry. If no type line exists, line ends as null and
                // every loop pass is skipped.
                while ( ( line != null ) && ( !line.Contains( "standard type:" ) ) )
                {
                    line = reader.ReadLine();
                }

                // A pass handles an entry only when the current line is a type line, and after
                // each entry the next line is read. In a well-formed file that line is the next
                // type line or the end marker. Once a pass meets any other line it reads nothing
                // more, so all later passes skip too. Example: a count of 3 with two entries gives
                // two standards, because the third pass sees the end marker.
                for ( int i = 0; i < n_num_design_standards; ++i )
                {
                    if ( ( line != null ) && ( line.Contains( "standard type:" ) ) )
                    {
                        // TryParse always assigns its out argument, so a failed parse leaves
                        // n_type at 0, not 2.
                        int n_type = 2;
                        Int32.TryParse( line.Substring( "  standard type: ".Length ), out n_type );
                        line = reader.ReadLine();
                        string name = line.Substring( "  name: ".Length );
                        name = name.Trim( '"' );

                        double c_2, c_1, c_4, c_3, c_6, c_5, c_8, c_7, c_9, c_10, c_11, c_12, c_13, c_14, c_15, c_16;
                        double c_16_1 = c_16 = c_15 = c_14 = c_13 = c_12 = c_11 = c_10 = c_9 = c_8 = c_7 = c_6 = c_5 = c_4 = c_3 = c_2 = c_1 = 1;

                        // Values are read in export order: c_1 permanent or dead favourable, c_2
                        // variable or live favourable, c_3 and c_4 the matching unfavourable pair,
                        // c_5 effective cohesion, c_6 shearing resistance or friction, c_7
                        // undrained strength, c_8 weight density, c_9 to c_15 the shared material,
                        // reinforcement and seismic factors, c_16_1 soil favourable and c_16 soil
                        // unfavourable. Each offset is a fixed character count that skips that
                        // line's label, so a label whose text changes length needs its offset
                        // changed here.
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 12 ), out c_1 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 11 ), out c_2 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 14 ), out c_3 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 13 ), out c_4 );

                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 31 ), out c_5 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 29 ), out c_6 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 31 ), out c_7 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 27 ), out c_8 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 18 ), out c_9 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 20 ), out c_10 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 20 ), out c_11 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 18 ), out c_12 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 24 ), out c_13 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 17 ), out c_14 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 23 ), out c_15 );

                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 22 ), out c_16_1 );
                        line = reader.ReadLine();
                        Double.TryParse( line.Substring( 24 ), out c_16 );

                        // Only the three BS8006 types become BSDesignStandard. Every other value,
                        // including integers not defined in the enum, becomes
                        // EurocodeDesignStandard.
                        if ( ( (DesignStandardType)n_type == DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995 ) ||
                            ( (DesignStandardType)n_type == DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010 ) ||
                            ( (DesignStandardType)n_type == DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006 ) )
                        {
                            // Soil arguments come first, unfavourable before favourable (c_16,
                            // c_16_1), followed by dead c_3, c_1 and live c_4, c_2. Weight density
                            // (c_8) is not passed.
                            BSDesignStandard item = new BSDesignStandard( (DesignStandardType)n_type, name, c_16, c_16_1, c_3, c_1, c_4, c_2, c_5, c_6, c_7, c_9, c_10, c_11, c_12, c_13, c_14, c_15 );
                            standards.Add( item );
                        }
                        else
                        {
                            // The soil values c_16 and c_16_1 are dropped, and the consequence
                            // factors are not in the file, so they stay at 1.0.
                            EurocodeDesignStandard item = new EurocodeDesignStandard( (DesignStandardType)n_type, name, c_3, c_1, c_4, c_2, c_5, c_6, c_7, c_8, c_9, c_10, c_11, c_12, c_13, c_14, c_15 );
                            standards.Add( item );
                        }
                        // Moves to what should be the next entry's type line or the end marker.
                        line = reader.ReadLine();
                    }
                }
                reader.Close();
                return standards;
            }
            }
            catch ( Exception ex )
            {
                // Returns null rather than the standards read so far, so a failure late in the
                // file discards the earlier entries too.
                System.Windows.MessageBox.Show( "Error importing design standard file.\n" + ex.Message );
                return null;
            }
        }
    }
}
