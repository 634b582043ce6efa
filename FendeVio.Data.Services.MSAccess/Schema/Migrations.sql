-- The migrations a database built from these scripts already holds: the schema is their end state.
-- Run after Master.sql, Vendor.sql and Hardware.sql.
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('0a4b3b81-57ca-4b36-9ad5-2690abb58262', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('14089711-0dfa-48b8-8c77-cbbf902b17ab', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('1f2a6073-f0cc-4303-906b-3519d3d72df1', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('27396e7a-8de5-4289-a0f6-85dcf339a711', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('2abf527e-42cd-4f73-b161-f300eb0207b7', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('31824056-0753-4680-b4cf-b9b4c00d45ac', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('51559aed-f20c-4924-9c7a-deed5b34d408', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('54ba1b35-1169-42c7-8d16-6e406fb618ee', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('5af7a810-1207-4ec0-b497-3c6010abc2b4', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('60644031-3ea1-4f6b-8002-9c053ba8049c', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('65d044f5-48c4-418e-87c3-67ab2cecc080', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('7624637e-b1e5-42bb-bc9a-249b834e4be7', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('79a6562f-f313-4cc9-a4ee-709b4b2b60da', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('91699a8f-75ab-4452-9606-f62b1e473a46', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('929e40ab-c781-4951-992c-429630883011', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('a1eaf699-ae62-4317-878c-54bea08840bb', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('a3171b55-c8f8-4ede-b0c3-e4891247f251', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('bae08abf-965d-4263-89c2-aa9b6b81e399', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('cb8fd4bf-88c5-48b5-8e19-c713bd28626b', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('cf9a5e18-8820-493f-a09c-b3c72d71228f', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('d167f241-4cf7-4f2a-96dd-e9680ee41157', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('d32f64be-6f4e-46ad-b96b-704527521ad6', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('daefe65f-8064-4a46-a0df-6f4b650efb91', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('ea6e6b16-4047-48ef-87fd-980a0f2dc35e', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('f5ddcef2-03e8-4206-bb2b-830beaf78182', CURRENT_TIMESTAMP);
INSERT INTO [MigrationHistory] ([Id], [DateCompleted]) VALUES ('f9d6c347-045c-4923-a1c6-b68401d03a1a', CURRENT_TIMESTAMP);
