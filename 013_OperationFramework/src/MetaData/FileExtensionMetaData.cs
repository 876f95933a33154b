/*
 * Describes which file extensions an input may take, as a non-empty list of named filter options.
 * It can render them as a Windows file picker filter string or as a flat list of extensions. Both
 * constructors run the same checks before storing anything. The option sequences are stored as
 * given and enumerated afresh on each read, so a list the caller changes later shows through.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OperationFramework.MetaData
{
    public class FileExtensionMetaData : IMetaData
    {


        public readonly IEnumerable<FilterOption> filterOptions;

        public FileExtensionMetaData(IEnumerable<FilterOption> filterOptions)
        {
            // A null sequence makes the null-conditional yield null, and the ?? false turns that
            // into a failed check, so null and empty both throw here.
            if (!(filterOptions?.Any()??false))
            {
                throw new ArgumentException(paramName: nameof(filterOptions),
                message: $"{nameof(filterOptions)} parameter must not be null or empty"
                );
            }
            

            this.filterOptions=filterOptions;
        }

        /// <summary>
        /// The cast picks the IEnumerable constructor, so params calls get the same null and empty
        /// checks.
        /// </summary>
        public FileExtensionMetaData(params FilterOption[] filterOptions) :this((IEnumerable<FilterOption>)filterOptions)
        {

        }

        /// <summary>
        /// The single "*" extension renders as "*.*" in FilterString, so it matches every file in a
        /// picker.
        /// </summary>
        public static readonly FilterOption AllFilesFilterOption = new FilterOption(description:"All Files(*.*)",extensionsWithoutPeriodOrAstrick:"*");

        public class FilterOption
        {
            public readonly IEnumerable<string> extensions;
            public readonly string description;

            public FilterOption(string description,IEnumerable<string> extensionsWithoutPeriodOrAstrick)
            {
                if (string.IsNullOrWhiteSpace(description))
                {
                    throw new ArgumentException(paramName: nameof(description),
                    message: "Description parameter must not be null or empty");
                }
                // Whitespace-only entries are rejected too, because each one would render as a
                // meaningless "*. " pattern.
                if (!(extensionsWithoutPeriodOrAstrick !=null && extensionsWithoutPeriodOrAstrick.Any()
                    && extensionsWithoutPeriodOrAstrick.All(ext=>!string.IsNullOrWhiteSpace(ext)))
                    )
                {
                    throw new ArgumentException(paramName: nameof(extensionsWithoutPeriodOrAstrick),
                    message: "Extensions must not be empty, and each extension must not be null or empty");
                }
                

                this.description=description;
                this.extensions=extensionsWithoutPeriodOrAstrick;
            }

            public FilterOption(string description,params string[] extensionsWithoutPeriodOrAstrick):this(description,(IEnumerable<string>)extensionsWithoutPeriodOrAstrick)
            {

            }

            /// <summary>
            /// Builds the picker's "label|patterns" pair: description "Images" with extensions
            /// "png" and "jpg" gives "Images|*.png;*.jpg".
            /// </summary>
            public string FilterString() => $"{description}|{string.Join(";",extensions.Select(ext=>$"*.{ext}"))}";

        }

        /// <summary>
        /// Duplicates across options collapse, so "png" listed in two options appears once; the
        /// all-files option contributes "*".
        /// </summary>
        public IEnumerable<string> AllowedExtensions => filterOptions.SelectMany(x=>x.extensions).Distinct();

        /// <summary>
        /// Options are joined with "|", so the Images option plus AllFilesFilterOption gives
        /// "Images|*.png;*.jpg|All Files(*.*)|*.*".
        /// </summary>
        public string WindowsFilePickerFilterString => string.Join("|",filterOptions.Select(x=>x.FilterString()));

        public string DescriptionOfWhatTheMetaDataIs => "File Extension Info";
    }
}
