/*
 * Holds a choice of file categories for backup and turns it into one flat list of extensions. Each
 * category flag switches on a fixed extension table built in the constructor. Extra user
 * extensions are added one at a time into the defined array. returnFileTypes joins them all,
 * starting with a "TAKE_ALL_FILES" marker when all is set. Copy and blank clear the defined list
 * before refilling or emptying it.
 */
namespace BackupAgent {
    public class FileTypesSelection {
        /// <summary>
        /// A new selection starts with only office documents and locked switched on.
        /// </summary>
        public bool officeDocuments = true;
        public bool pictures;
        public bool music;
        public bool accounting;
        public bool sourceCode;
        public bool compiledCode;
        public bool all;
        public bool locked = true;
        private string[] officeDocumentsExt;
        private string[] picturesExt;
        private string[] musicExt;
        private string[] accountingExt;
        private string[] sourceCodeExt;
        private string[] compiledCodeExt;

        /// <summary>
        /// defined holds exactly definedInd entries: it is null when definedInd is 0, and otherwise
        /// an array of that length.
        /// </summary>
        public string[] defined;
        public int definedInd = 0;

        public void Copy(FileTypesSelection fts) {
            this.officeDocuments = fts.officeDocuments;
            this.pictures = fts.pictures;
            this.music = fts.music;
            this.accounting = fts.accounting;
            this.sourceCode = fts.sourceCode;
            this.compiledCode = fts.compiledCode;
            this.all = fts.all;
            this.locked = fts.locked;
            // Clearing first makes the copied entries replace the current ones instead of being
            // appended; the loop reads only the first fts.definedInd entries of the source.
            this.removeAllDefined();
            if (fts.definedInd > 0) {
                for (int i = 0; i < fts.definedInd; i++)
                    this.addDefined(fts.defined[i]);
            }
        }

        /// <summary>
        /// Turns off every flag, locked included, and empties the defined list, so returnFileTypes
        /// then gives only null slots.
        /// </summary>
        public void blank() {
            this.officeDocuments = false;
            this.pictures = false;
            this.music = false;
            this.accounting = false;
            this.sourceCode = false;
            this.compiledCode = false;
            this.all = false;
            this.removeAllDefined();
            this.all = false;
            this.locked = false;
        }

        public FileTypesSelection() {
            this.officeDocumentsExt = new string[] { "doc", "mdb", "pub", "wpd", "xls", "txt", "docx", "xlsx", "ppt" };
            this.picturesExt = new string[] { "bmp", "gif", "jpg", "png", "xpm", "jpeg" };
            this.musicExt = new string[] { "midi", "mp2", "mp3", "wav", "wma" };
            this.accountingExt = new string[] { "box", "myo", "qba", "qbw", "sdb" };
            this.sourceCodeExt = new string[] { "aspx", "c", "chm", "cmd", "config", "cpp", "cs", "css", "dsp", "h", "hpp", "htm", "html", "ico", "ism", "js", "nsi", "pl", "py", "rc", "rc2", "reg", "shtml", "sln", "tlh", "txt", "vb", "vbproj", "vcproj", "vsproj", "xml", "xsl", "xslt" };
            this.compiledCodeExt = new string[] { "a", "aps", "dll", "enc", "exe", "idb", "lib", "ncb", "obj", "pch", "pdb", "res", "sbr" };
        }

        /// <summary>
        /// Grows the array by one slot per call: with two entries, definedInd becomes 3, the loop
        /// copies indices 0 and 1 and stops with i at 2, where the copy of str goes.
        /// </summary>
        public void addDefined(string str) {
            string[] temp = this.defined;
            this.definedInd++;
            this.defined = null;
            this.defined = new string[this.definedInd];
            int i = 0;
            if (temp != null) {
                for (i = 0; i < temp.Length; i++)
                    this.defined[i] = temp[i];
            }
            this.defined[i] = new string(str.ToCharArray());
        }

        public void removeAllDefined() {
            this.defined = null;
            this.definedInd = 0;
        }

        public bool getAll() {
            return this.all;
        }

        /// <summary>
        /// Fills a MAX_EXT-slot array from index 0 in this order: marker, office, pictures, music,
        /// accounting, source code, compiled code, then defined entries; unused slots stay null.
        /// With every flag set, the fixed part takes 72 slots (1 + 9 + 6 + 5 + 5 + 33 + 13),
        /// leaving 228 for defined entries.
        /// </summary>
        public string[] returnFileTypes() {
            string[] fileTypes = new string[@global.MAX_EXT];
            int j = 0;
            if (getAll()) {
                fileTypes[j++] = new string("TAKE_ALL_FILES".ToCharArray());
            }
            if (this.officeDocuments) {
                for (int i = 0; i < this.officeDocumentsExt.Length; i++)
                    fileTypes[j++] = new string(this.officeDocumentsExt[i].ToCharArray());
            }
            if (this.pictures) {
                for (int i = 0; i < this.picturesExt.Length; i++)
                    fileTypes[j++] = new string(this.picturesExt[i].ToCharArray());
            }
            if (this.music) {
                for (int i = 0; i < this.musicExt.Length; i++)
                    fileTypes[j++] = new string(this.musicExt[i].ToCharArray());
            }
            if (this.accounting) {
                for (int i = 0; i < this.accountingExt.Length; i++)
                    fileTypes[j++] = new string(this.accountingExt[i].ToCharArray());
            }
            if (this.sourceCode) {
                for (int i = 0; i < this.sourceCodeExt.Length; i++)
                    fileTypes[j++] = new string(this.sourceCodeExt[i].ToCharArray());
            }
            if (this.compiledCode) {
                for (int i = 0; i < this.compiledCodeExt.Length; i++)
                    fileTypes[j++] = new string(this.compiledCodeExt[i].ToCharArray());
            }
            if (this.definedInd != 0) {
                for (int i = 0; i < this.definedInd; i++)
                    fileTypes[j++] = new string(this.defined[i].ToCharArray());
            }
            return fileTypes;
        }
    }
}
