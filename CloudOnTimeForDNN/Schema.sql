-- The module's own schema, for PostgreSQL in place of SQL Server (databaseOwner dbo, objectQualifier empty).
CREATE TABLE OAuthApps (ClientID text PRIMARY KEY, ClientSecret text, RedirectUri text, AllowedScopes text, AllowedTokens text);
CREATE TABLE OAuthGrantRequests (GrantRequestID serial PRIMARY KEY, ClientID text, UserID text, Scopes text, Tokens text,
  AuthorizationCode text, Expires timestamp);
CREATE TABLE OAuthGrants (GrantID serial PRIMARY KEY, ClientID text, UserID text, Scopes text, Tokens text,
  AccessToken text, AccessTokenExpires timestamp, RefreshToken text);

CREATE SCHEMA IF NOT EXISTS dbo;

-- The settings of every tab module of a desktop module, one row a setting, ordered by tab module.
CREATE FUNCTION dbo.CloudOnTimeForDNN_spGetAllModuleSettings(text)
RETURNS TABLE (TabModuleId int, SettingName text, SettingValue text) LANGUAGE sql AS $$
  SELECT s.TabModuleID, s.SettingName, s.SettingValue
  FROM DesktopModules d
  JOIN ModuleDefinitions md ON md.DesktopModuleID = d.DesktopModuleID
  JOIN Modules m ON m.ModuleDefID = md.ModuleDefID
  JOIN TabModules tm ON tm.ModuleID = m.ModuleID
  JOIN TabModuleSettings s ON s.TabModuleID = tm.TabModuleID
  WHERE d.ModuleName = $1
  ORDER BY s.TabModuleID
$$;

CREATE PROCEDURE dbo.CloudOnTimeForDNN_spClearExpiredGrantsAndRequests() LANGUAGE sql AS $$
  DELETE FROM OAuthGrants WHERE AccessTokenExpires < LOCALTIMESTAMP;
  DELETE FROM OAuthGrantRequests WHERE Expires < LOCALTIMESTAMP;
$$;
