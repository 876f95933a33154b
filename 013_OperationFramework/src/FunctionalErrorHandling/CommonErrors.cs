/*
 * Holds ready-made, user-facing descriptions of common file and IO failures, and groups them into
 * one set for file access work. Each description pairs fixed title, description, cause and
 * solution text with a lambda that turns the caught exception into a short message. The
 * descriptions are static readonly fields, so each is built once when the class is first used and
 * is then shared by every caller. CommonErrorSets builds its set from these same field instances
 * rather than from fresh copies.
 */
using System;
using System.IO;

namespace OperationFramework.FunctionalErrorHandling
{
    /// <summary>
    /// Each field is typed on the exception it describes, so its message lambda receives that
    /// exception type directly and can read its members without casting.
    /// </summary>
    public static class CommonErrors
    {
        /// <summary>
        /// Only this message draws on the exception, through its FileName member: a FileName of
        /// "report.txt" gives "File named report.txt could not be found.", and a null FileName
        /// leaves an empty gap in the text.
        /// </summary>
        public static readonly ExceptionBasedUserFacingErrorDescription<System.IO.FileNotFoundException> 
            FileNotFoundError = new ExceptionBasedUserFacingErrorDescription<System.IO.FileNotFoundException>
            (
                errorTitle: "File Not Found",
                errorDescription: "An attempt was made to access a file which does not exist, or could not be found.",
                errorCauses: "This can be caused by mis-spelled file names, or the file you are attempting to access may have been moved or delted.",
                reccomendedSolutions: "Ensure the file name is spelled correctly, including drive name, directory, file name, and file extension.",
                getErrorMessageFromException:(ex)=>{
                    return $"File named {ex.FileName} could not be found.";
                }
            ) ;

        /// <summary>
        /// The message lambda ignores the exception and always returns the same fixed text, as it
        /// does in the other entries below except the file one.
        /// </summary>
        public static readonly ExceptionBasedUserFacingErrorDescription<System.IO.DirectoryNotFoundException> 
            DirectoryNotFoundError = new ExceptionBasedUserFacingErrorDescription<System.IO.DirectoryNotFoundException>
            (
                errorTitle: "Directory Not Found",
                errorDescription: "An attempt was made to access a directory which does not exist, or could not be found.",
                errorCauses: "This can be caused by mis-spelled directory names, or the directory you are attempting to access may have been moved or delted.",
                reccomendedSolutions: "Ensure the directory name is spelled correctly, including drive name.",
                getErrorMessageFromException:(ex)=>{
                    return $"Directory could not be found.";
                }
            ) ;

        /// <summary>
        /// DriveNotFoundException describes a missing drive or share, so the text names both; the
        /// message is fixed and does not name the drive.
        /// </summary>
        public static readonly ExceptionBasedUserFacingErrorDescription<System.IO.DriveNotFoundException> 
            DriveNotFoundError = new ExceptionBasedUserFacingErrorDescription<System.IO.DriveNotFoundException>
            (
                errorTitle: "Drive Not Found",
                errorDescription: "An attempt was made to access a drive or share which does not exist, or could not be found.",
                errorCauses: "This can be caused by mis-spelled drive name, or the drive you are attempting to access may have been moved, delted, renamed, or un-mapped.",
                reccomendedSolutions: "Ensure the drive name is spelled correctly, and is accessible",
                getErrorMessageFromException:(ex)=>{
                    return $"Drive could not be found.";
                }
            ) ;

        /// <summary>
        /// The recommended solution mentions the legacy Windows path length limit, so this text is
        /// written for Windows users.
        /// </summary>
        public static readonly ExceptionBasedUserFacingErrorDescription<System.IO.PathTooLongException> 
            PathTooLongError = new ExceptionBasedUserFacingErrorDescription<System.IO.PathTooLongException>
            (
                errorTitle: "Path Too Long",
                errorDescription: "The file path specified is too long to be handled by the operating system.",
                errorCauses: "This error is caused by the path being too long, though correctly configured operating systems should have a very long maximum path length.",
                reccomendedSolutions: "One option to resolve this issues is of course to reduce the number of characters in the path (full path, drive name, directory, and file name). Another option is to ensure that your operating system is configured to handle long path lengths. Legacy configurations of Windows only allow 256 character paths.",
                getErrorMessageFromException:(ex)=>{
                    return $"Path name is too long.";
                }
            ) ;
        
        /// <summary>
        /// UnauthorizedAccessException does not derive from IOException, so this entry is the only
        /// one in the set whose exception falls outside the IO family.
        /// </summary>
        public static readonly ExceptionBasedUserFacingErrorDescription<System.UnauthorizedAccessException> 
            UnautherizedAccessError = new ExceptionBasedUserFacingErrorDescription<System.UnauthorizedAccessException>
            (
                errorTitle: "Unauthoerized Access",
                errorDescription: "An attempt was made to access or create a file which you are not authoerized to access.",
                errorCauses: "This can be caused by a lack of user permissions with your operating system, attempting to write to a read only file, or the file is in use by another program.",
                reccomendedSolutions: "Ensure you have adequet user permissions, the file in question is not read only, and that the file is not in use.",
                getErrorMessageFromException:(ex)=>{
                    return $"File could not be accessed, unauthorized.";
                }
            ) ;
        
     

        /// <summary>
        /// IOException is the base type of the four IO exceptions above, so any of those exceptions
        /// also fits this general entry; the message is deliberately generic.
        /// </summary>
        public static readonly ExceptionBasedUserFacingErrorDescription<System.IO.IOException> 
            GeneralIOException = new ExceptionBasedUserFacingErrorDescription<System.IO.IOException>
            (
                errorTitle: "General Input/Output Error",
                errorDescription: "We were unable to perform an input/output task. This is likely caused by issues accessing a file or the network.",
                errorCauses: "This is a very general error and could be caused by any number of issues including incorrect configuration or user permissions.",
                reccomendedSolutions: "Ensure that the file or network resource is accessible and try again.",
                getErrorMessageFromException:(ex)=>{
                    return $"Input/Output opeation failed.";
                }
            ) ;
    }

    /// <summary>
    /// Groups shared descriptions into sets that an operation can name as the errors it may raise.
    /// </summary>
    public static class CommonErrorSets
    {
        /// <summary>
        /// The six type parameters match the six descriptions one for one and in the same order.
        /// FileNotFoundException, DirectoryNotFoundException, DriveNotFoundException and
        /// PathTooLongException all derive from IOException, which comes last.
        /// </summary>
        public static readonly ExceptionBasedErrorSet<FileNotFoundException,DirectoryNotFoundException,DriveNotFoundException,PathTooLongException,UnauthorizedAccessException,IOException> FileAccessErrors 
            = new ExceptionBasedErrorSet<FileNotFoundException,DirectoryNotFoundException,DriveNotFoundException,PathTooLongException,UnauthorizedAccessException,IOException>(
                CommonErrors.FileNotFoundError,
                CommonErrors.DirectoryNotFoundError,
                CommonErrors.DriveNotFoundError,
                CommonErrors.PathTooLongError,
                CommonErrors.UnautherizedAccessError,
                CommonErrors.GeneralIOException
            );
    }
}
