/*
 * Extends FileDialog with three open-dialog options, multiple selection, the read-only checked
 * state and whether the read-only option is shown, each stored through Get/Set and defaulting to
 * false.
 */
using VagabondK;
using Talletro.Shared.Extensions;
using Talletro.Shared;

namespace Talletro.Client
{
    public abstract class OpenFileDialog : FileDialog
    {
        /// <summary>
        /// 다중선택여부
        /// </summary>
        public bool Multiselect { get => Get(false); set => Set(value); }
        /// <summary>
        /// 읽기전용상태
        /// </summary>
        public bool ReadOnlyChecked { get => Get(false); set => Set(value); }
        /// <summary>
        /// 읽기전용상태표시
        /// </summary>
        public bool ShowReadOnly { get => Get(false); set => Set(value); }
    }
}
