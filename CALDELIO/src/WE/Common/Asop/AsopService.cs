/*
 * Unpacks a zip of HTML document files into a named folder, packs such a folder back into a zip,
 * inserts or removes named <a> bookmarks in the folder's HTML files, and lists <a id> anchors with
 * the text of their enclosing paragraph. The archive layout round-trips: CompressDocument writes
 * entries under a documentId/ top folder, and UnZipDocument requires every file to share one top
 * folder, which it renames to fileName. MarkupDocument loads each top-level .htm/.html file as
 * Windows-1251, runs the chosen mix of RemoveAll, MarkAllP and MarkNumericP on it, and saves it
 * back in place. Those helpers share one head/body structure check and one compiled regex for
 * leading paragraph numbers.
 */
using HtmlAgilityPack;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using WE.Common.Asop.Models;
using WE.Common.Asop.Enums;
using System.Text.RegularExpressions;

namespace WE.Common.Asop
{
    public static class AsopService
    {
        #region public

        /// <summary>
        /// метод распаковывает документ в указанную директорию из потока
        /// </summary>
        /// <param name="fileName">название папки</param>
        /// <param name="fileData">архив</param>
        /// <param name="pathToFolder">абсолютный путь к директории</param>
        public static void UnZipDocument(string fileName, byte[] fileData, string pathToFolder)
        {
            // Declared outside the try so the catch can tell whether a prior folder was moved
            // aside and must be restored.
            string base_directory = null;
            string backup_directory = null;
            try
            {
                if (String.IsNullOrEmpty(fileName))
                    throw new Exception("Неправильно задано имя файла");
                if (String.IsNullOrEmpty(pathToFolder))
                    throw new Exception("Неправильно задано имя папки");
                if (fileData == null || fileData.Length == 0)
                    throw new Exception("Файл поврежден или имеет неизвестный формат");

                // The target folder is pathToFolder/fileName; whatever it held before is moved
                // aside first, so unpacking replaces it rather than merging.
                base_directory = Path.Combine(pathToFolder, fileName);
                // basePrefix is the full target path ending in a separator, e.g. C:\docs\42\, so
                // the containment check below does not let a sibling such as C:\docs\420 pass.
                string baseFullPath = Path.GetFullPath(base_directory);
                string basePrefix = baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? baseFullPath
                    : baseFullPath + Path.DirectorySeparatorChar;

                //удаляем директорию и распаковываем в нее 
                if (Directory.Exists(base_directory))
                {
                    // The old folder is renamed to a unique sibling (the folder name, an
                    // underscore and a 32-hex-digit GUID) instead of being deleted, so a failed
                    // unpack can put it back.
                    backup_directory = base_directory + "_" + Guid.NewGuid().ToString("N");
                    Directory.Move(base_directory, backup_directory);
                }

                //распаковка документа
                using (MemoryStream stream = new MemoryStream(fileData))
                {
                    stream.Position = 0;
                    string topDirName = "";
                    using (ZipFile zipFile = new ZipFile(stream))
                    {
                        // Directory entries are skipped; folders are created from each file's own
                        // path, so an archive without explicit folder entries still unpacks.
                        foreach (ZipEntry entry in zipFile)
                        {
                            //выполняем распаковку, когда файл не является директорией
                            if (entry.IsFile)
                            {
                                // The first path segment is the archive's top folder and every
                                // file must share it: doc/a.htm and doc/img/b.png pass, but a
                                // later file under other/ throws. An entry with no '/' makes
                                // IndexOf return -1 and Substring throw, which rolls back like any
                                // other failure.
                                string name = entry.Name.Substring(0, entry.Name.IndexOf('/'));
                                if (!string.IsNullOrEmpty(topDirName) && topDirName != name)
                                    throw new Exception("Архив повреждён или имеет неизвестный формат");
                                topDirName = name;
                                // Renames the archive's top folder to fileName, changing only the
                                // first segment of the path.
                                string fileName2 = fileName + entry.Name.Substring(topDirName.Length);
                                // Resolving .. segments and then requiring basePrefix means an
                                // entry such as doc/../../x.htm, which would land outside
                                // pathToFolder/fileName, fails the whole unpack instead of being
                                // written there.
                                string path = Path.GetFullPath(Path.Combine(pathToFolder, fileName2));
                                if (!path.StartsWith(basePrefix, StringComparison.Ordinal))
                                    throw new Exception("Архив повреждён или имеет неизвестный формат");
                                string fileDirectory = Path.GetDirectoryName(path);
                                //создаем директорию и выполняем распаковку файлов в нее
                                if (!string.IsNullOrEmpty(fileDirectory))
                                    Directory.CreateDirectory(fileDirectory);
                                byte[] data = new byte[4096];
                                // File.Create overwrites an existing file, so if two entries have
                                // the same name, the later one is kept.
                                using (Stream inputStream = zipFile.GetInputStream(entry))
                                    using (Stream outputStream = File.Create(path))
                                        StreamUtils.Copy(inputStream, outputStream, data);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Rollback runs only when a prior folder was moved aside: the partial output is
                // deleted and the backup is renamed back. With no prior folder, files written
                // before the failure stay. The exception is rethrown in both cases.
                if (backup_directory != null)
                {
                    if (Directory.Exists(base_directory))
                        Directory.Delete(base_directory, true);
                    Directory.Move(backup_directory, base_directory);
                }
                throw;
            }
            // Reached only on success, so the old contents are discarded only after the new ones
            // are fully written.
            if (backup_directory != null)
                Directory.Delete(backup_directory, true);
        }

        /// <summary>
        /// метод выполняет упаковку в zip-архив
        /// </summary>
        /// <typeparam name="T">тип идентификатора</typeparam>
        /// <param name="documentId">идентификатор архива</param>
        /// <param name="pathToTempFolder">абсолютный путь к директории</param>
        /// <returns>zip-архив</returns>
        public static byte[] CompressDocument<T>(T documentId, string pathToTempFolder)
        {
            using (var stream = new MemoryStream())
            {
                using (var zipStream = new ZipOutputStream(stream))
                {
                    // Level 3 on SharpZipLib's 0-9 scale trades some size for speed.
                    zipStream.SetLevel(3);
                    // folderOffset cuts pathToTempFolder and one separator from each file path, so
                    // entries start with the documentId folder. For example, C:\tmp (length 6)
                    // gives 7, and C:\tmp\42\a.htm becomes 42\a.htm, which CleanName turns into
                    // 42/a.htm. Only a trailing backslash counts as a separator already present.
                    int folderOffset = pathToTempFolder.Length + (pathToTempFolder.EndsWith("\\") ? 0 : 1);
                    CompressFolder(Path.Combine(pathToTempFolder, documentId.ToString()), zipStream, folderOffset);
                }
                // ToArray runs after the ZipOutputStream is disposed, which finishes the archive;
                // MemoryStream.ToArray still returns the bytes after the stream is closed.
                return stream.ToArray();
            }            
        }         
        #endregion

        #region private methods
        /// <summary>
        /// Writes every file of path, then recurses into each subfolder depth-first, all into the
        /// one open zipStream. folderOffset is the same at every depth, so entry names keep their
        /// full path below the temp folder. Empty subfolders produce no entries.
        /// </summary>
        private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            string[] files = Directory.GetFiles(path);
            foreach (string filename in files)
            {
                //Выполняем поиск по всем файлам в корневой папке
                FileInfo fi = new FileInfo(filename);
                //определяем имя запакованного файла в архиве и его дату
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(filename.Substring(folderOffset)));
                // Timestamp and size are taken from the file on disk before the entry is opened.
                entry.DateTime = fi.LastWriteTime;
                entry.Size = fi.Length;
                zipStream.PutNextEntry(entry);

                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(filename))
                {
                    //выполняем чтение файла, его упаковку, запись в архив
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                // Finishes this entry's compressed data before the next PutNextEntry starts
                // another.
                zipStream.CloseEntry();
            }
            //если внутри папки есть папки, вызываем те же методы для папки
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
                CompressFolder(folder, zipStream, folderOffset);
        }

        /// <summary>
        /// метод возвращает список всех закладок
        /// </summary>
        /// <param name="pathToFiles">путь к файлам</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static IList<Anchor> GetAllAnchor(string[] pathToFiles)
        {
            try
            {
                List<Anchor> result = new List<Anchor>();

                // A null or empty list throws, but paths that do not exist are skipped silently,
                // so the result can still be empty.
                if (pathToFiles == null || pathToFiles.Length == 0)
                    throw new Exception("Список файлов пуст");

                foreach (string path in pathToFiles)
                {
                    if (File.Exists(path))
                    {
                        FileInfo info = new FileInfo(path);

                        //загружаем файл с разметкой в HtmlDocument
                        HtmlDocument doc = new HtmlDocument();
                        // Unlike MarkupDocument, no encoding is passed when loading here.
                        doc.Load(info.FullName);

                        // The kind is chosen by substring of the full path, tested in the order
                        // About, Apendix, Document, so a path containing several names takes the
                        // first: C:\x\About\Document.htm counts as About. Paths matching none are
                        // skipped, and Index is never assigned.
                        FileType type = FileType.About;
                        if (path.Contains(FileType.About.ToString()))
                            type = FileType.About;
                        else if (path.Contains(FileType.Apendix.ToString()))
                            type = FileType.Apendix;
                        else if (path.Contains(FileType.Document.ToString()))
                            type = FileType.Document;
                        else
                            continue;

                        // Only <a> elements with an id attribute are listed, not the name-based
                        // bookmarks that MarkupDocument writes; this lookup makes no head/body
                        // check.
                        foreach (HtmlNode node in GetAllAnchorById(ref doc))
                        {
                            if (node.ParentNode != null)
                            {
                                HtmlNode pNode = node.ParentNode;
                                // Climbs to the nearest enclosing <p>. An anchor with no <p>
                                // ancestor reaches the root, pNode becomes null and the anchor is
                                // left out.
                                while (pNode.Name != "p")
                                {
                                    if (pNode.ParentNode == null)
                                    {
                                        pNode = null;
                                        break;
                                    }
                                    pNode = pNode.ParentNode;
                                }
                                if (pNode != null)
                                {
                                    byte[] utfBytes = System.Text.Encoding.Default.GetBytes(pNode.InnerText);
                                    // Two anchors in the same paragraph give two entries with the
                                    // same Text.
                                    result.Add(new Anchor
                                    {
                                        Id = node.Attributes["id"].Value,
                                        File = type,
                                        Text = System.Text.Encoding.UTF8.GetString(utfBytes, 0, utfBytes.Length),
                                    }); ;
                                }
                            }

                        }

                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// метод размечает документ
        /// </summary>
        /// <param name="markType">тип разметки</param>
        /// <param name="DirectoryPath">путь к файлам документа</param>
        /// <exception cref="Exception"></exception>
        public static void MarkupDocument(MarkupType markType, string DirectoryPath)
        {
            try
            {
                // Only files directly in the folder are processed, not subfolders; an existing
                // folder with no files throws.
                if (!Directory.Exists(DirectoryPath))
                    throw new Exception("Папка с файлами документа не найдена " + DirectoryPath);

                string[] filesPathList = Directory.GetFiles(DirectoryPath);
                if (filesPathList.Length == 0)
                    throw new Exception("Папка " + DirectoryPath + " не содержит файлов документа");

                foreach (string path in filesPathList)
                {
                    FileInfo info = new FileInfo(path);

                    //выполняем проверки
                    if (info.Extension == ".htm" || info.Extension == ".html")
                    {
                        //пропускаем файл index.htm, содержащий клиентский скрипт для отображения документа
                        if (Path.GetFileNameWithoutExtension(info.Name) == "index")
                            continue;

                        //загружаем файл с разметкой в HtmlDocument
                        HtmlDocument doc = new HtmlDocument();
                        // Files are read and written as Windows-1251; the true flag lets a
                        // byte-order mark override that when reading.
                        doc.Load(info.FullName, System.Text.Encoding.GetEncoding(1251), true);
                         
                        // Delete-and-mark modes run RemoveAll first, so old name bookmarks are
                        // cleared and their paragraphs are no longer skipped by the marking step.
                        // A value outside the five cases leaves the document unchanged, but it is
                        // still saved.
                        switch (markType)
                        {
                            //удаляем закладки
                            case MarkupType.DeletingBookmarks:
                                RemoveAll(ref doc);
                                break;

                            //размечаем абзацы, сохраняя ранее размеченные закладки
                            case MarkupType.MarkupParagraphsKeepingBookmarks:
                                MarkAllP(ref doc);
                                break;

                            //удаляем и размечаем заново все абзацы
                            case MarkupType.MarkupParagraphsDeletingBookmarks:
                                RemoveAll(ref doc);
                                MarkAllP(ref doc);
                                break;

                            //удаляем и размечаем только пронумерованные абзацы
                            case MarkupType.MarkupNumberedParagraphsDeletingBookmarks:
                                RemoveAll(ref doc);
                                MarkNumericP(ref doc);
                                break;

                            //размечаем пронумерованные абзацы
                            case MarkupType.MarkupNumberedParagraphsKeepingBookmarks:
                                MarkNumericP(ref doc);
                                break;
                        }
                        //сохраняем размеченный файл Html-документа
                        doc.Save(info.FullName, System.Text.Encoding.GetEncoding(1251));
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        
        #endregion

        #region private methods

        /// <summary>
        /// метод выполняет проверку структуры документа
        /// </summary>
        /// <param name="CurrentDocument">HTML-документ</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static bool CheckStructureDocument(HtmlDocument CurrentDocument)
        {
            try
            {
                // Either returns true or throws with a message naming the missing tag. Tag names
                // are compared case-insensitively, and only their presence somewhere in the tree
                // is checked, not their nesting.
                if (CurrentDocument.DocumentNode.Descendants()
                    .Where(n => n.Name.ToLower() == "head")
                    .FirstOrDefault() == null)
                    throw new Exception("Разметка документа сформирована неверно: отсутствует тег HEAD");

                if (CurrentDocument.DocumentNode.Descendants()
                    .Where(n => n.Name.ToLower() == "body")
                    .FirstOrDefault() == null)
                    throw new Exception("Разметка документа сформирована неверно: отсутствует тег BODY");
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// метод возвращает коллекцию HTML-элементов - закладки в документе
        /// </summary>
        /// <param name="CurrentDocument"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static IEnumerable<HtmlNode> GetAllAnchorByName(ref HtmlDocument CurrentDocument)
        {
            try
            {
                if (!CheckStructureDocument(CurrentDocument))
                    throw new Exception("Файл поврежден или имеет неизвестный формат");

                // ToList takes a snapshot, so callers such as RemoveAll can change the returned
                // nodes' attributes while iterating.
                return CurrentDocument.DocumentNode.DescendantsAndSelf()
                    .Where(m => m.Name == "a" && m.Attributes["name"] != null)
                    .ToList();
            }
            catch
            {
                throw;
            }
        }
        private static IEnumerable<HtmlNode> GetAllAnchorById(ref HtmlDocument CurrentDocument)
        {
            try
            {

                // Unlike the name-based search, this makes no head/body check, so a fragment
                // without those tags still yields its anchors.
                return CurrentDocument.DocumentNode.DescendantsAndSelf()
                    .Where(m => m.Name == "a" && m.Attributes["id"] != null)
                    .ToList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// метод возвращает коллекцию HTML-элементов - абзацы в документе
        /// </summary>
        /// <param name="CurrentDocument"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static IEnumerable<HtmlNode> GetAllP(ref HtmlDocument CurrentDocument)
        {
            try
            {
                if (!CheckStructureDocument(CurrentDocument))
                    throw new Exception("Файл поврежден или имеет неизвестный формат");


                // Includes nested <p> elements as well as top-level ones, in document order.
                return CurrentDocument.DocumentNode.DescendantsAndSelf()
                    .Where(m => m.Name == "p")
                    .ToList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// метод возвращает коллекцию HTML-элементов - пронумерованные абзацы в документе
        /// </summary>
        /// <param name="CurrentDocument"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static IEnumerable<HtmlNode> GetNumericP(ref HtmlDocument CurrentDocument)
        {
            try
            {
                if (!CheckStructureDocument(CurrentDocument))
                    throw new Exception("Файл поврежден или имеет неизвестный формат");

                 // The regex takes optional leading whitespace, then digits, each optionally
                 // followed by one dot. "12.3. Scope" matches "12.3.", but text that starts with a
                 // letter does not match.
                 return CurrentDocument.DocumentNode.DescendantsAndSelf()
                    .Where(m => m.Name == "p" && _startWithNumber.IsMatch(m.InnerText))
                    .ToList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// метод удаляет все закладки из документа
        /// </summary>
        /// <param name="CurrentDocument"></param>
        /// <exception cref="Exception"></exception>
        private static void RemoveAll(ref HtmlDocument CurrentDocument)
        {
            try
            {
                if (!CheckStructureDocument(CurrentDocument))
                    throw new Exception("Файл поврежден или имеет неизвестный формат");
                // Removing the name attribute turns a bookmark with no other attributes or content
                // into an empty <a></a>.
                foreach (HtmlNode item in GetAllAnchorByName(ref CurrentDocument))
                {
                    item.Attributes.Remove("name");
                }
                // The serialized HTML is searched for the literal text <a></a> and reparsed after
                // removal. So <a name='au_3'></a> disappears, while <a name='x' href='y'>link</a>
                // keeps its element with only the name gone.
                CurrentDocument.DocumentNode.InnerHtml = CurrentDocument.DocumentNode.InnerHtml.Replace("<a></a>", "");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// метод вставляет закладки в документ для каждого абзаца
        /// </summary>
        /// <param name="CurrentDocument"></param>
        /// <exception cref="Exception"></exception>
        private static void MarkAllP(ref HtmlDocument CurrentDocument)
        {
            try
            {
                // Paragraphs are listed before any insertion; GetAllP fails with an exception if
                // head or body is missing.
                IEnumerable<HtmlNode> nodes = GetAllP(ref CurrentDocument);
                // Names already present anywhere in the file are collected once, before any
                // insertion, so new au_ names never collide with them.
                HashSet<string> usedNames = new HashSet<string>(GetAllAnchorByName(ref CurrentDocument).Select(m => m.Attributes["name"].Value));
                int x = 0;
                foreach (HtmlNode node in nodes)
                {
                    // Paragraphs whose text is exactly "&nbsp;" or that already hold a named
                    // anchor are skipped; the counter only advances on insertion.
                    if (node.InnerText != "&nbsp;" && !node.InnerHtml.Contains("<a name="))
                    {
                        // Names run au_0, au_1, ... per file, skipping names already in the file.
                        while (usedNames.Contains($"au_{x}"))
                            x++;
                        // For example, with au_0 and au_2 already used, the first new paragraph
                        // gets au_1 and the next gets au_3. Assigning InnerHtml reparses the
                        // paragraph's content with the anchor as its first child.
                        node.InnerHtml = node.InnerHtml.Insert(0, $"<a name = 'au_{x}'></a>");
                        x++;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// меод вставляет закладки в документ для абзаца, содержащего номер
        /// </summary>
        /// <param name="CurrentDocument"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static HtmlDocument MarkNumericP(ref HtmlDocument CurrentDocument)
        {
            try
            {
                // Only paragraphs whose text starts with a number are candidates; the match below
                // turns that number into the bookmark name.
                var nodes = GetNumericP(ref CurrentDocument);
                List<string> numbers = new List<string>();
                
                int x = 0;
                foreach (HtmlNode node in nodes)
                {
                    if (node.InnerText != "&nbsp;" && !node.InnerHtml.Contains("<a name="))
                    {
                        // Dots become underscores and a final underscore is dropped, so "12.3."
                        // gives b_12_3 and "7 Intro" gives b_7.
                        string num = _startWithNumber.Match(node.InnerText).Value.Replace('.', '_');
                        if(num[num.Length -1] == '_')
                        {
                            num = num.Substring(0, num.Length - 1);
                        }
                        
                        // A number already used in this file is not marked again, so only the
                        // first paragraph with that number gets its b_ bookmark.
                        if (!numbers.Any(x => x == num))
                        {
                            node.InnerHtml = node.InnerHtml.Insert(0, $"<a name = 'b_{num}'></a>");
                            numbers.Add(num);
                            x++;
                        }
                    }
                    
                }
                return CurrentDocument;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Метод отдает все закладки в документе
        /// </summary>
        /// <param name="CurrentDocument"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static IEnumerable<string> GetAllAnchorNames(HtmlDocument CurrentDocument)
        {
            try
            {
 
                // The head/body check runs when this method is called, because GetAllAnchorByName
                // builds its list eagerly. Only the Select is deferred and reads each name when
                // the result is enumerated.
                return GetAllAnchorByName(ref CurrentDocument)
                    .Select(m => m.Attributes["name"].Value);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region statics

        //шаблон для извлечения всех чисел абзаца до первого знака препинания
        private static Regex _startWithNumber = new Regex(@"^\s*([0-9][.]{0,1})+", RegexOptions.Compiled);

        #endregion

    }
}
