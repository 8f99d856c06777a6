using VagabondK;
using Talletro.Shared.Extensions;

namespace Talletro.Client
{
    /// <summary>
    /// Adds the save-specific prompts on top of FileDialog. CreatePrompt defaults to false and
    /// OverwritePrompt defaults to true.
    /// </summary>
    public abstract class SaveFileDialog : FileDialog
    {
        /// <summary>
        /// 파일 생성 확인 여부
        /// </summary>
        public bool CreatePrompt { get => Get(false); set => Set(value); }
        /// <summary>
        /// 덮어쓰기 확인 여부
        /// </summary>
        public bool OverwritePrompt { get => Get(true); set => Set(value); }
    }
}
