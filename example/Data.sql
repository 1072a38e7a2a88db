-- Stand-in for a DNN site's data: its portal, users, the module and four pages with one instance of it each.
INSERT INTO Portals VALUES (0, 'Security Demo');
INSERT INTO Users VALUES (1, 'alex', 'Alex', 'Sample', 'Alex Sample', 'alex@example.com'),
  (2, 'kim', 'Kim', 'Lee', 'Kim Lee', 'kim@example.com');
INSERT INTO Roles VALUES (1, 0, 'Registered Users'), (2, 0, 'Subscribers');
INSERT INTO UserRoles VALUES (1, 1), (1, 2), (2, 1);
INSERT INTO DesktopModules VALUES (1, 'CloudOnTimeForDNN');
INSERT INTO ModuleDefinitions VALUES (1, 1);
INSERT INTO Modules VALUES (1, 1), (2, 1), (3, 1), (4, 1);
INSERT INTO TabModules VALUES (1, 1, 1), (2, 2, 2), (3, 3, 3), (4, 4, 4);
INSERT INTO TabModuleSettings VALUES
  (1, 'Mode', 'AuthenticationEndpoint'), (1, 'ClientID', 'app1'), (1, 'ClientSecret', 'secret1'),
  (1, 'RedirectUri', 'http://localhost:5000/appservices/saas/dnn'), (1, 'AllowedScopes', 'profile email'),
  (1, 'AllowedTokens', 'User:FirstName,User:Email,Portal:PortalName'),
  (2, 'Mode', 'DataPresentation'), (2, 'ParentModule', '1'), (2, 'Page', 'Customers'), (2, 'Height', '600'),
  (2, 'ShowNavigation', 'false'),
  (3, 'Mode', 'DataLink'), (3, 'ParentModule', '1'), (3, 'Page', 'Orders'), (3, 'LinkText', 'Orders');
