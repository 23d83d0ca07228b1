/*
 * Loads the cashback config through the base loader. If the stored authorization token is blank,
 * it replaces the whole config with the default and saves it.
 */
using Clients.MtsCashback.Models;

namespace Plugin.SailPlay.App.Helpers.Config;

public sealed class MtsCashbackConfigLoader : BaseConfigLoader<MtsCashbackConfig>
{
    public static string FileName = "mts_cashback_config.xml";

    protected override string BaseConfigFileName => "base.mts_cashback_config.xml";
    protected override string ConfigFileName => FileName;

    public override MtsCashbackConfig Load(bool useCache = true)
    {
        var config = base.Load(useCache);

        // The default token is not blank, so after this Save the next load keeps what it reads.
        if (string.IsNullOrWhiteSpace(config.AuthorizationToken))
        {
            config = GetDefaultConfig();
            Save(config);
        }

        return config;
    }

    protected override MtsCashbackConfig GetDefaultConfig()
    {
        return new MtsCashbackConfig
        {
            Server = "https://freecom-app.mts.ru/i/certificateservice",
            AuthorizationToken = "YOUR_AUTHORIZATION_TOKEN"
        };
    }
}
