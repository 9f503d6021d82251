/*
 * Copies media records, their files, originals, notes and tags from a source database (the merge
 * database unless another is passed) into the output database. Files from the merge media
 * directory are copied into the read database's media directory. AttachMedia handles one object's
 * media, links them to the target object and may carry over the preferred photo and profile
 * picture. ProcessUnlinkedMedias then picks up merge media that have no links.
 * _mergeMediaFilesProcessed maps source media IDs to output IDs, so each source file is imported
 * once and later requests reuse it. Failures are appended to the shared exception list instead of
 * being thrown.
 */
using FTM.Data;
using FTM.Data.Commands.CommandCreators;
using FTM.Data.Commands.Merge;
using FTM.Data.CommandDescription;
using FTM.Data.DB;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Objects;
using FTM.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FTM.Research
{
    public class MergeMediaManager
    {
        private readonly IFtmDatabaseNext _dbRead;
        private readonly IFtmDatabaseNext _dbMerge;
        private readonly IFtmDatabaseNext _dbOutput;
        private readonly IList<string> _exceptions;
        /// <summary>
        /// When true, merge media files are copied into the read media directory even if they are
        /// outside the merge media directory.
        /// </summary>
        private readonly bool _dbMergeIsInTemp;
        /// <summary>
        /// Set only for the length of one AttachMedia or ProcessUnlinkedMedias batch, and used when
        /// a new media record is created.
        /// </summary>
        private MergeMediaFileOriginalManager _mediaFileOriginalManager;
        /// <summary>
        /// Non-null only during an AttachMedia batch. When it is null, ProcessMediaTags falls back
        /// to _dbMerge.
        /// </summary>
        private IFtmDatabaseNext _dbFrom;
        /// <summary>
        /// Caches tags resolved by name for sources other than the merge database.
        /// </summary>
        private readonly Dictionary<string, IDbTag> _tagsByName = new Dictionary<string, IDbTag>();
        /// <summary>
        /// Maps a source media file ID to the output media file ID created or found for it.
        /// </summary>
        private readonly Dictionary<int, int> _mergeMediaFilesProcessed = new Dictionary<int, int>();
        /// <summary>
        /// All read-database media are loaded on first access and never reloaded afterwards.
        /// </summary>
        private readonly Lazy<IList<IDbMediaFile>> _dbMediaFiles;
        /// <summary>
        /// Maps merge tag IDs to target tags. It is built on first use by CreateMediaTagsMapping.
        /// </summary>
        private readonly Lazy<IDictionary<int, IDbTag>> _dbTags;

        public MergeMediaManager(IFtmDatabaseNext dbRead,
            IFtmDatabaseNext dbMerge,
            IFtmDatabaseNext dbOutput,
            IList<string> exceptions, bool dbMergeIsInTemp=false)
        {
            _dbRead = dbRead;
            _dbMerge = dbMerge;
            _dbOutput = dbOutput;
            _dbMergeIsInTemp = dbMergeIsInTemp;
            _exceptions = exceptions;
            _dbMediaFiles = new Lazy<IList<IDbMediaFile>>(() => _dbRead.DbMediaFileManager.GetAll());
            _dbTags = new Lazy<IDictionary<int, IDbTag>>(CreateMediaTagsMapping);
        }
        public void AttachMedia(IDbDataObject fromObject, IDbDataObject toObject)
        {
            AttachMedia(fromObject, toObject, _dbMerge);
        }
        public void AttachMedia(IDbDataObject fromObject, IDbDataObject toObject, IFtmDatabaseNext dbFrom)
        {
            if (fromObject == null || toObject == null) return;

            try
            {
                var mediaFiles = new List<IDbMediaFile>(dbFrom.DbMediaFileManager.GetMediaFiles(fromObject));
                // Returning here skips the profile photo handling as well.
                if (!mediaFiles.Any()) return;

                _mediaFileOriginalManager =
                    new MergeMediaFileOriginalManager(dbFrom, _dbOutput, _exceptions);
                _dbFrom = dbFrom;
                // The finally block clears the per-batch state even when one file fails, so later
                // calls do not see a stale source.
                try
                {
                    CreateMediaDirectory(_dbRead.MediaDirectory);
                    foreach (var mergeDbMediaFile in mediaFiles)
                    {
                        var mediaFileOriginal =
                            dbFrom.DbMediaFileOriginalManager.GetByMediaFileId(mergeDbMediaFile.ID);

                        CreateNewDbMediaFile(mergeDbMediaFile, mediaFileOriginal, toObject);
                    }
                }
                finally
                {
                    _mediaFileOriginalManager = null;
                    _dbFrom = null;
                }

                // Runs after the loop because UpdateProfilePhoto needs the preferred media file
                // already recorded in _mergeMediaFilesProcessed.
                if (UpdateProfilePhoto(fromObject, toObject))
                {
                    CopyPersonProfilePicture(fromObject, toObject, dbFrom, _dbOutput);
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining files of this object; it is recorded and not
                // rethrown.
                _exceptions.Add(e.ToString());
            }
        }
        /// <summary>
        /// Imports merge-database media that have no links and were not processed by earlier
        /// AttachMedia calls, without linking them to anything.
        /// </summary>
        public void ProcessUnlinkedMedias()
        {
            var mediaFiles = _dbMerge.DbMediaFileManager.GetAll();
            // Compares counts only. For example, 5 merge media with 5 already processed returns at
            // once without scanning.
            if (mediaFiles == null || mediaFiles.Count <= _mergeMediaFilesProcessed.Count) return;

            _mediaFileOriginalManager = new MergeMediaFileOriginalManager(_dbMerge, _dbOutput, _exceptions);
            try
            {
                CreateMediaDirectory(_dbRead.MediaDirectory);
                // The merge command scope is sized by the total media count and closes after the
                // loop.
                using (MergeCommandCreator.Create<CommandMergeMedia>(mediaFiles.Count))
                {
                    foreach (var mergeDbMediaFile in mediaFiles)
                    {
                        if (!_mergeMediaFilesProcessed.ContainsKey(mergeDbMediaFile.ID)
                            && mergeDbMediaFile.MediaLinks.Count == 0)
                        {
                            var mediaFileOriginal =
                                _dbMerge.DbMediaFileOriginalManager.GetByMediaFileId(mergeDbMediaFile.ID);

                            // A null target creates an ownerless media record, and
                            // LinkMediaToObject then does nothing.
                            CreateNewDbMediaFile(mergeDbMediaFile, mediaFileOriginal, null);
                        }
                    }
                }
            }
            finally
            {
                _mediaFileOriginalManager = null;
            }
        }

        /// <summary>
        /// Returns true only when both objects are persons, the source has a preferred photo, the
        /// target has none, and that photo was processed. For example, source preferred 12 mapped
        /// to 40, with target preferred 0, sets the target to 40 and copies the crop.
        /// </summary>
        private bool UpdateProfilePhoto(IDbDataObject fromObject, IDbDataObject toObject)
        {
            if (!(fromObject is IDbPerson fromDbPerson)) return false;

            if (!(toObject is IDbPerson toDbPerson) || fromDbPerson.PreferredMediaFileId == 0
                                                    || toDbPerson.PreferredMediaFileId > 0
                                                    || !_mergeMediaFilesProcessed.TryGetValue(
                                                        fromDbPerson.PreferredMediaFileId,
                                                        out var processedDbMediaFileId)) return false;

            toDbPerson.PreferredMediaFileId = processedDbMediaFileId;
            toDbPerson.PreferredMediaFileCrop = fromDbPerson.PreferredMediaFileCrop;
            toDbPerson.Save();

            return true;
        }

        /// <summary>
        /// Skips when the source picture is missing or the target already has one, and creates the
        /// profile folder before copying.
        /// </summary>
        private void CopyPersonProfilePicture(IDbDataObject fromPerson, IDbDataObject toPerson,
            IFtmDatabaseCore dbFrom, IFtmDatabaseCore dbOutput)
        {
            var fromPersonPicture =
                PersonProfilesUtil.ConstructMediaPath(fromPerson.ID, dbFrom.MediaDirectory);
            if (!FileUtils.Exists(fromPersonPicture)) return;

            var toPersonPicture =
                PersonProfilesUtil.ConstructMediaPath(toPerson.ID, dbOutput.MediaDirectory);
            if (FileUtils.Exists(toPersonPicture)) return;

            var toPersonPictureDir =
                PersonProfilesUtil.GetPersonProfileFolder(dbOutput.MediaDirectory);
            if (!Directory.Exists(toPersonPictureDir))
            {
                Directory.CreateDirectory(toPersonPictureDir);
            }

            CopyFileToNewName(fromPersonPicture, toPersonPicture);
        }
        private void CreateNewDbMediaFile(IDbMediaFile mergeDbMediaFile,
            IDbMediaFileOriginal mediaFileOriginal,
            IDbDataObject toObject)
        {
            if (mergeDbMediaFile == null) return;

            var dbMedia = ProcessMediaFile(mergeDbMediaFile, mediaFileOriginal, toObject);
            // Linking happens even when the media was imported earlier, so one file can be linked
            // to several objects.
            LinkMediaToObject(dbMedia, toObject);
        }

        private void LinkMediaToObject(IDbMediaFile dbMedia, IDbDataObject toObject)
        {
            if (dbMedia != null && toObject != null)
            {
                _dbOutput.DbMediaLinkManager.AddMediaFile(toObject, dbMedia, -1);
            }
        }
        /// <summary>
        /// A file already processed returns its output record without re-importing tags or notes.
        /// An empty file name returns null and is not recorded, so nothing gets linked.
        /// </summary>
        private IDbMediaFile ProcessMediaFile(IDbMediaFile mergeDbMediaFile,
            IDbMediaFileOriginal mediaFileOriginal, IDbDataObject toObject)
        {
            if (_mergeMediaFilesProcessed.TryGetValue(mergeDbMediaFile.ID, out var dbMediaFileId))
            {
                return ReadDbMediaFile(dbMediaFileId);
            }
            if (string.IsNullOrEmpty(mergeDbMediaFile.FileName)) return null;

            // Tags and notes below are added even when this returns an existing record rather than
            // a new one.
            var dbMedia = GetOrCreateDbMediaFile(mergeDbMediaFile, mediaFileOriginal, toObject);

            ProcessMediaTags(mergeDbMediaFile, dbMedia);
            ProcessMediaNotes(mergeDbMediaFile, dbMedia);

            _mergeMediaFilesProcessed.Add(mergeDbMediaFile.ID, dbMedia.ID);
            return dbMedia;
        }

        private IDbMediaFile GetOrCreateDbMediaFile(IDbMediaFile mergeDbMediaFile,
            IDbMediaFileOriginal mediaFileOriginal, IDbDataObject toObject)
        {
            IDbMediaFile dbMedia = null;
            string newFilename;
            // Files in or under the merge media directory, or all files when the merge database is
            // temporary, are moved into the read media directory. Other paths are referenced where
            // they are.
            if (mergeDbMediaFile.IsInMediaDirectory || mergeDbMediaFile.FileName.Contains(_dbMerge.MediaDirectory) || _dbMergeIsInTemp)
            {
                newFilename = Path.Combine(_dbRead.MediaDirectory, Path.GetFileName(mergeDbMediaFile.FileName));
                // A matching read-database media record makes the copy unnecessary, and that
                // record is used as is.
                dbMedia = GetDbMediaFileByContent(mergeDbMediaFile);
                if (dbMedia == null)
                {
                    if (FindNewFilename(mergeDbMediaFile, ref newFilename))
                    {
                        CopyFileToNewName(mergeDbMediaFile.FileName, newFilename);
                    }
                }
            }
            else
            {
                // The external file is not copied; the new record keeps its original path.
                newFilename = mergeDbMediaFile.FileName;
            }

            if (dbMedia == null)
            {
                dbMedia = SearchMediaInExists(mergeDbMediaFile);
            }

            if (dbMedia == null)
            {
                dbMedia = CreateDbMediaFile(mergeDbMediaFile, toObject, newFilename);
                // The original is processed only for newly created records.
                _mediaFileOriginalManager.Process(mergeDbMediaFile, mediaFileOriginal, dbMedia);
            }

            return dbMedia;
        }

        /// <summary>
        /// Scans every read-database media record and calls FileUtils.FileCompare on each until one
        /// matches, so cost grows with the number of media.
        /// </summary>
        private IDbMediaFile GetDbMediaFileByContent(IDbMediaFile mergeDbMediaFile)
        {
            var dbMedia = _dbMediaFiles.Value
                .FirstOrDefault(toMediaItem => FileUtils.FileCompare(toMediaItem.FileName, mergeDbMediaFile.FileName));
            return dbMedia;
        }

        /// <summary>
        /// Returns false when a file already at the candidate name compares equal, meaning no copy
        /// is needed. For example, with photo.jpg taken by a different file, it tries photo(1).jpg,
        /// then photo(2).jpg, and so on.
        /// </summary>
        private bool FindNewFilename(IDbMediaFile mergeDbMediaFile, ref string newFilename)
        {
            var index = 0;
            while (File.Exists(newFilename))
            {
                //if is the same file
                if (FileUtils.FileCompare(newFilename, mergeDbMediaFile.FileName))
                {
                    return false;
                }

                //if is another file, rename
                index++;
                newFilename = Path.Combine(_dbRead.MediaDirectory,
                    $"{Path.GetFileNameWithoutExtension(mergeDbMediaFile.FileName)}({index}){Path.GetExtension(mergeDbMediaFile.FileName)}");
            }
            return true;
        }

        /// <summary>
        /// A failed copy is recorded, and the caller still creates the record pointing at the
        /// destination name.
        /// </summary>
        private void CopyFileToNewName(string sourceFileName, string destinationFilename)
        {
            try
            {
                FileUtils.CopyWithTimeAttributes(sourceFileName, destinationFilename);
            }
            catch (Exception e)
            {
                _exceptions.Add(e.ToString());
            }
        }

        private IDbMediaFile CreateDbMediaFile(IDbMediaFile mergeDbMediaFile, IDbDataObject toObject, string newFilename)
        {
            IDbMediaFile dbMedia;
            // The record is created inside the command title scope, with the target object as
            // owner when one is given.
            using (DefaultCommandOwnerTitleScope.OpenMediaScopeFromDbMediaFile(mergeDbMediaFile, newFilename))
            {
                dbMedia = toObject != null
                    ? _dbOutput.DbMediaFileManager.CreateMediaFile(toObject, -1)
                    : _dbOutput.DbMediaFileManager.CreateMediaFile();
            }

            dbMedia.PID = mergeDbMediaFile.PID;
            dbMedia.Caption = mergeDbMediaFile.Caption;
            dbMedia.Description = mergeDbMediaFile.Description;
            dbMedia.FileDate = mergeDbMediaFile.FileDate;
            dbMedia.FileModifiedTime = mergeDbMediaFile.FileModifiedTime;
            dbMedia.FileName = newFilename;
            dbMedia.Thumbnail = mergeDbMediaFile.Thumbnail;
            dbMedia.IsPrivate = mergeDbMediaFile.IsPrivate;
            dbMedia.Save();
            return dbMedia;
        }
        
        /// <summary>
        /// A non-empty PID decides the match alone, and no thumbnail comparison is made in that
        /// case. Without a PID, only media-directory or temp-sourced files with a thumbnail are
        /// matched, by equal file name and equal thumbnail.
        /// </summary>
        private IDbMediaFile SearchMediaInExists(IDbMediaFile mergeDbMediaFile)
        {
            if (!string.IsNullOrEmpty(mergeDbMediaFile.PID))
            {
                return _dbMediaFiles.Value.FirstOrDefault(x => x.PID == mergeDbMediaFile.PID);
            }
            if (mergeDbMediaFile.IsInMediaDirectory || _dbMergeIsInTemp)
            {
                if (mergeDbMediaFile.Thumbnail!=null)
                {
                    return _dbMediaFiles.Value.FirstOrDefault(tempMedia => tempMedia.IsInMediaDirectory &&
                                                                        tempMedia.Thumbnail!=null &&
                                                                        Path.GetFileName(tempMedia.FileName) ==
                                                                        Path.GetFileName(mergeDbMediaFile.FileName) &&
                                                                        tempMedia.Thumbnail.Equals(mergeDbMediaFile.Thumbnail));
                }
            }
            return null;
        }

        /// <summary>
        /// Each merge tag is paired with the first read-database tag of the same name (exact,
        /// case-sensitive match), or with a new tag created in the output database.
        /// </summary>
        private IDictionary<int, IDbTag> CreateMediaTagsMapping()
        {
            var dbTagsByIDs = new Dictionary<int, IDbTag>();

            var mergeTags = _dbMerge.DbTagManager.GetAllTags(NextDbMediaFileMetaData.Table.LinkTableID);
            var ftmTags = _dbRead.DbTagManager.GetAllTags(NextDbMediaFileMetaData.Table.LinkTableID);
            foreach (var mergeTag in mergeTags)
            {
                var ftmTag = ftmTags
                    .FirstOrDefault(hostTag => mergeTag.Name == hostTag.Name)
                    ?? _dbOutput.DbTagManager.CreateTag(0, mergeTag.Name, false, null, false, NextDbMediaFileMetaData.Table.LinkTableID);

                dbTagsByIDs.Add(mergeTag.ID, ftmTag);
            }

            return dbTagsByIDs;
        }

        /// <summary>
        /// Each note is recreated in the output database and linked to the new media record.
        /// </summary>
        private void ProcessMediaNotes(IDbMediaFile mergeDbMediaFile, IDbDataObject dbMedia)
        {
            foreach (var mergeDbNote in mergeDbMediaFile.Notes)
            {
                var dbNote = _dbOutput.DbNoteManager.CreateNote(mergeDbNote);
                dbNote.Text = mergeDbNote.Text;
                dbNote.LinkedDataObject = dbMedia;
                dbNote.Save();
            }
        }

        private void ProcessMediaTags(IDbDataObject mergeDbMediaFile, IDbDataObject dbMedia)
        {
            var dbFrom = _dbFrom ?? _dbMerge;
            var mergeDbTags = dbFrom.DbTagManager.GetTags(mergeDbMediaFile);
            if (mergeDbTags == null || mergeDbTags.Count == 0) return;

            foreach (var mergeDbTag in mergeDbTags)
            {
                // Merge-database tags use the precomputed ID mapping. Tags from other sources are
                // matched by name.
                var dbTag = dbFrom == _dbMerge
                    ? (_dbTags.Value.TryGetValue(mergeDbTag.ID, out var mappedTag) ? mappedTag : null)
                    : GetOrCreateTagByName(mergeDbTag.Name);
                if (dbTag == null) continue;

                AttachMediaTag(dbMedia, dbTag);
            }

            // Saved once after all tags are attached.
            dbMedia.Save();
        }

        /// <summary>
        /// Looks in the name cache, then the mapped tags, then the read database (queried again on
        /// each miss), and finally creates the tag in the output database. The result is cached.
        /// </summary>
        private IDbTag GetOrCreateTagByName(string name)
        {
            if (_tagsByName.TryGetValue(name, out var dbTag)) return dbTag;

            dbTag = _dbTags.Value.Values.FirstOrDefault(tag => tag.Name == name)
                ?? _dbRead.DbTagManager.GetAllTags(NextDbMediaFileMetaData.Table.LinkTableID).FirstOrDefault(tag => tag.Name == name)
                ?? _dbOutput.DbTagManager.CreateTag(0, name, false, null, false, NextDbMediaFileMetaData.Table.LinkTableID);
            _tagsByName.Add(name, dbTag);
            return dbTag;
        }

        /// <summary>
        /// Attaches the tag only if the media is not already among its associated objects.
        /// Exceptions are swallowed without being recorded.
        /// </summary>
        private void AttachMediaTag(IDbDataObject dbMedia, IDbTag dbTag)
        {
            try
            {
                if (!_dbOutput.DbTagLinkManager.IsIdPresentAmongAssociatedObjects(dbTag, NextDbUtil.MediaFile, dbMedia.ID))
                {
                    _dbOutput.DbTagLinkManager.AttachTag(dbMedia, dbTag);
                }
            }
            catch (Exception) { }
        }

        private IDbMediaFile ReadDbMediaFile(int id)
        {
            return _dbOutput.DbMediaFileManager.Get(id);
        }

        private static void CreateMediaDirectory(string mediaDirectory)
        {
            if (!string.IsNullOrEmpty(mediaDirectory) &&
                Directory.Exists(mediaDirectory)==false)
            {
                Directory.CreateDirectory(mediaDirectory);
            }
        }
    }
}
