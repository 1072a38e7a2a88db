-- Stand-in for DNN's own tables, on PostgreSQL: DNN's names, only the columns that this project reads.
CREATE TABLE Portals (PortalID int PRIMARY KEY, PortalName text NOT NULL);
CREATE TABLE Users (UserID int PRIMARY KEY, Username text NOT NULL UNIQUE, FirstName text, LastName text, DisplayName text, Email text);
CREATE TABLE Roles (RoleID int PRIMARY KEY, PortalID int NOT NULL REFERENCES Portals, RoleName text NOT NULL);
CREATE TABLE UserRoles (UserID int REFERENCES Users, RoleID int REFERENCES Roles, PRIMARY KEY (UserID, RoleID));
CREATE TABLE DesktopModules (DesktopModuleID int PRIMARY KEY, ModuleName text NOT NULL UNIQUE);
CREATE TABLE ModuleDefinitions (ModuleDefID int PRIMARY KEY, DesktopModuleID int NOT NULL REFERENCES DesktopModules);
CREATE TABLE Modules (ModuleID int PRIMARY KEY, ModuleDefID int NOT NULL REFERENCES ModuleDefinitions);
CREATE TABLE TabModules (TabModuleID int PRIMARY KEY, TabID int NOT NULL, ModuleID int NOT NULL REFERENCES Modules);
CREATE TABLE TabModuleSettings (TabModuleID int REFERENCES TabModules, SettingName text, SettingValue text NOT NULL,
  PRIMARY KEY (TabModuleID, SettingName));
