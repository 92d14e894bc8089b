using System;
using System.IO;
using Newtonsoft.Json;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// 프로그램 옆 settings.json 을 처음 쓸 때 읽어 프로그램 전체가 한 AppSettings 를 쓴다.
    /// 파일이 없으면 기본값. 파일 값은 AppSettings 기본값 위에 덮어쓰므로 (Newtonsoft 기본 병합)
    /// 옛 파일에 없는 레인지도 AppSettings 가 미리 채운 대로 남는다.
    /// </summary>
    public class ConfigManager
    {
        private static readonly Lazy<ConfigManager> instance = new Lazy<ConfigManager>(
            () => new ConfigManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json")));

        private readonly string path;

        public static ConfigManager Instance => instance.Value;

        public AppSettings Settings { get; }

        private ConfigManager(string path)
        {
            this.path = path;
            Settings = new AppSettings();
            if (File.Exists(path))
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), Settings);
            }
        }

        public void Save()
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(Settings, Formatting.Indented));
        }
    }
}
