/*
 * Copies a media file's backed-up original from one database's backup directory to another's,
 * under the target file's backup name, and then records the original's hash in the output
 * database. Process returns quietly at the first unmet condition: there is no original record, the
 * target file name is empty, the source backup is missing, or a backup already exists at the
 * destination. Copy failures are appended as text to the caller-supplied exceptions list instead
 * of being thrown, so the caller decides how to handle them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FTM.Data;
using FTM.Data.DB;
using FTM.Data.NextDB;
using FTM.Shared;

namespace FTM.Research
{
    public class MergeMediaFileOriginalManager
    {
        private readonly IFtmDatabaseNext _dbFrom;
        private readonly IFtmDatabaseNext _dbOutput;
        private readonly IList<string> _exceptions;

        public MergeMediaFileOriginalManager(IFtmDatabaseNext dbFrom, IFtmDatabaseNext dbOutput, IList<string> exceptions)
        {
            _dbFrom = dbFrom;
            _dbOutput = dbOutput;
            _exceptions = exceptions;
        }

        public void Process(IDbMediaFile sourceDbMediaFile, IDbMediaFileOriginal sourceMediaFileOriginal, IDbMediaFile targetDbMediaFile)
        {
            if (sourceMediaFileOriginal == null || string.IsNullOrEmpty(targetDbMediaFile.FileName))
                return;

            string sourceDirectory = MediaBackuper.GetBackupDirectoryByMediaDirectory(_dbFrom.MediaDirectory);
            // Backup names are built from each file's own name and id, so the source path uses
            // source values and the destination path uses target values, even when the file names
            // match.
            string sourceFilename = Path.Combine(sourceDirectory, MediaBackuper.ConstructBackupName(sourceDbMediaFile.FileName, sourceDbMediaFile.ID));

            if (!FileUtils.Exists(sourceFilename))
                return;

            string destinationDirectory = MediaBackuper.GetBackupDirectoryByMediaDirectory(_dbOutput.MediaDirectory);
            string destinationFilename = Path.Combine(destinationDirectory, MediaBackuper.ConstructBackupName(targetDbMediaFile.FileName, targetDbMediaFile.ID));

            // An existing destination backup is left untouched, and no hash record is inserted for
            // it.
            if (FileUtils.Exists(destinationFilename))
                return;

            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            if (CopyFileToNewName(sourceFilename, destinationFilename))
            {
                // The hash is taken from the source original because the copied file is that same
                // file, and the record is inserted only after the copy succeeded.
                _dbOutput.DbMediaFileOriginalManager.Insert(targetDbMediaFile.ID, sourceMediaFileOriginal.FileHash);
            }
        }

        private bool CopyFileToNewName(string sourceFileName, string destinationFilename)
        {
            try
            {
                FileUtils.CopyWithTimeAttributes(sourceFileName, destinationFilename);
                return true;
            }
            catch (Exception ex)
            {
                // Only the copy itself is guarded; the directory check and creation above can
                // still throw to the caller.
                _exceptions.Add(ex.ToString());
                return false;
            }
        }
    }
}
