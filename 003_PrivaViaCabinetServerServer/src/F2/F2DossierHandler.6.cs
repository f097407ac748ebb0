using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using AngleSharp;
using PrivaVia.ACL.Common.Enum;
using PrivaVia.ActivityEngine;
using PrivaVia.ActivityEngine.Client;
using PrivaVia.Archivist.Helpers;
using PrivaVia.Authenticate.Client;
using PrivaVia.CaseFile;
using PrivaVia.Castle;
using PrivaVia.CMail.Model;
using PrivaVia.Cabinet.Scripting.Common.API.DossierInfo;
using PrivaVia.Cabinet.Server.Repository;
using PrivaVia.Cabinet.Equipment;
using PrivaVia.Cabinet.Providers;
using PrivaVia.Cabinet.Server.Server.DocV2;
using PrivaVia.Cabinet.Server.Server.F2.Merge.FileSplitAndMergeLoader;
using PrivaVia.Cabinet.Server.Server.Mail.MailNotification;
using PrivaVia.Cabinet.Server.Server.MessageLog;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.ContactPerson.Common;
using PrivaVia.Cabinet.Server.Server.KeepInfo;
using PrivaVia.Cabinet.DataAccessInformation;
using PrivaVia.Console;
using PrivaVia.F2.SelfService.Interface.ResourceModels;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Features.Wcf;
using PrivaVia.Utility;
using PrivaVia.DocumentMapServices.Common;
using PrivaVia.F2.Case;
using PrivaVia.F2.Case.Common;
using PrivaVia.F2.DataAccess;
using PrivaVia.F2.Domain;
using PrivaVia.F2.EsdhParty.Common;
using PrivaVia.F2.Organization.Common;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.BusinessLogic;
using PrivaVia.Product.F2.Common.CaseFile;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DatabaseModel;
using PrivaVia.Product.F2.Common.DataRowModels.IO;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.FindAndMergeContact;
using PrivaVia.Product.F2.Common.Logging.Search;
using PrivaVia.Product.F2.Common.Mail;
using PrivaVia.Product.F2.Common.Parties;
using PrivaVia.Product.F2.Common.RolesDescription;
using PrivaVia.Product.F2.Common.Security;
using PrivaVia.Product.F2.Common.Search;
using PrivaVia.Product.F2.Common.TaskQueue;
using PrivaVia.Product.F2.Common.Tasks;
using PrivaVia.Product.F2.Common.Users;
using PrivaVia.Product.F2.Proxy.V2;
using PrivaVia.Product.OutputManager.Common.Constant;
using PrivaVia.SearchEngine.Domain;
using PrivaVia.StringUtility;
using PrivaVia.UI.Common.Html;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrivaVia.Cabinet.Helpers;
using PrivaVia.Cabinet.Logging;
using PrivaVia.DBAppSettings;
using PrivaVia.Debugging;
using PrivaVia.CaseFile.Model;
using PrivaVia.F2.Businesslogic;
using PrivaVia.F2.Case.Common.DetailedModel;
using PrivaVia.F2.Case.Model;
using PrivaVia.F2.Common;
using PrivaVia.F2.Common.Models.RolesDescription;
using PrivaVia.F2.EsdhParty.BusinessLogic;
using PrivaVia.F2.EsdhParty.Common.DetailedModel;
using PrivaVia.F2.EsdhParty.Common.Model;
using PrivaVia.F2.Organization.Common.User;
using PrivaVia.F2.Product.Documents;
using PrivaVia.F2.Product.Settings.Common.DatabaseModel;
using PrivaVia.F2.UIRules.Common;
using PrivaVia.IntIdMap.Common;
using PrivaVia.Model;
using PrivaVia.Mail;
using PrivaVia.Mail.Data.Models;
using OutputManager.Common.MessageBodies;
using PrivaVia.ACL.Common.Enum.F2AccessRoleType;
using PrivaVia.Cabinet.Equipment.HistoryLogging;
using PrivaVia.Cabinet.Equipment.OutputDistribution;
using PrivaVia.Cabinet.Equipment.OutputDistribution.KonPDF;
using PrivaVia.Cabinet.Helpers.DocumentIdConverter;
using PrivaVia.Cabinet.Helpers.UserUtility;
using PrivaVia.Cabinet.Providers.AccessPermission;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.Action;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.Utilities;
using PrivaVia.Cabinet.Server.Server.Barcode.Handler;
using PrivaVia.Cabinet.Server.Server.CaseFile;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Importing.Requisition;
using PrivaVia.Cabinet.Server.Server.Mail;
using PrivaVia.Cabinet.Server.Server.Mail.EmailPolicy;
using PrivaVia.Cabinet.Server.Server.Mail.EmailReceipt;
using PrivaVia.Cabinet.Server.Server.Merge;
using PrivaVia.Cabinet.Server.Server.Merge.SybFormMerge;
using PrivaVia.Cabinet.Server.Server.Merge.TembaaMerge;
using PrivaVia.Cabinet.Server.Server.NewsChannel;
using PrivaVia.Cabinet.Server.Server.PartyTransformation;
using PrivaVia.Cabinet.Server.Server.Permissions;
using PrivaVia.Cabinet.Server.Server.Resources;
using PrivaVia.Cabinet.Server.Server.SearchDatabase;
using PrivaVia.Cabinet.Server.Server.TaskQueueProcessor;
using PrivaVia.Cabinet.Server.Server.Utility;
using PrivaVia.Cabinet.Server.Server.Utility.DataAccessModels;
using PrivaVia.Cabinet.Server.Server.Utility.FilterUtility;
using PrivaVia.Cabinet.Server.Server.Utility.TableHandlers;
using PrivaVia.Core.Domain;
using PrivaVia.Core.ErrorHandling;
using PrivaVia.DBTransactions;
using PrivaVia.EncodingTools;
using PrivaVia.F2.Businesslogic.Merge.SybFormMerge;
using PrivaVia.F2.Businesslogic.Merge.TembaaMerge;
using PrivaVia.F2.Businesslogic.ScheduledTasks;
using PrivaVia.F2.Businesslogic.ScheduledTasks.ArchiveRecordImportTask;
using PrivaVia.F2.EsdhParty.DataAccess;
using PrivaVia.F2.Organization.DataAccess;
using PrivaVia.F2.Organization.DataAccess.QueryableViews;
using PrivaVia.F2.Organization.Messages;
using PrivaVia.F2.Product.Common;
using PrivaVia.F2.Product.Settings.Common.Settings;
using PrivaVia.F2.UIRules.DataAccess;
using PrivaVia.F2.UIRules.DataAccess.QueryableViews;
using PrivaVia.F2.UIRules.Messages;
using PrivaVia.Framework;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.IntIdMap.Handlers;
using PrivaVia.Log;
using PrivaVia.Mail.Data.API;
using PrivaVia.MailIntegration.MailHandlers.Pop3;
using PrivaVia.MailIntegration.Model;
using PrivaVia.Product.F2.Common.GenericHelpClasses;
using PrivaVia.Product.F2.Common.Signature;
using PrivaVia.Product.F2.Common.Signature.QESfSignature;
using PrivaVia.Product.F2.Common.TinyX.Core;
using PrivaVia.Product.F2.Common.TinyX.Dns;
using PrivaVia.Product.F2.Common.TinyX.Messages;
using PrivaVia.Product.F2.Common.WordMacros;
using PrivaVia.Product.F2.CuttingEdge;
using PrivaVia.Product.F2.Interface.BusinessLogic;
using PrivaVia.Product.F2.Notification;
using PrivaVia.Product.F2.Proxy;
using System.Diagnostics;
using PrivaVia.SearchEngine;
using PrivaVia.Services.CaseParty;
using PrivaVia.Services.SardEafSigning;
using PrivaVia.SMS.Common.Message;
using PrivaVia.StampHarvester;
using PrivaVia.TaskService.WSContract;
using PrivaVia.HtmlAgilityPack.Extensions.StringExtensions;
using PrivaVia.HtmlAgilityPack.Extensions;
using PrivaVia.Product.F2.CuttingEdge;
using PrivaVia.Utility.Timing;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.Model;
using PrivaVia.Cabinet.Server.Server.PartyExternalOrgLookup;
using PrivaVia.Product.F2.Common.Constants;
using PrivaVia.Cabinet.Server.Server.Archivist.ArchivistMapper;
using PrivaVia.Product.OutputManager.Common;
using PrivaVia.F2.NgDP.Sending.Common.Models;
using Wcf.Common;
using PrivaVia.Archivist.Helpers.ArchivistMapper;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;
using PrivaVia.Archivist.Helpers;
using PrivaVia.Cabinet.DataAccess;
using PrivaVia.Cabinet.Providers.DataSource;
using PrivaVia.Cabinet.Server;
using PrivaVia.Cabinet.Server.Server.DataSource;
using PrivaVia.Cabinet.Server.Server.Decode.DecodeHandler;
using PrivaVia.Cabinet.Server.Server.DocV2.Logging;
using PrivaVia.Cabinet.Server.Server.DocV2.Utils;
using PrivaVia.Cabinet.Server.Server.F2.Merge.ElementsProcesser;
using PrivaVia.Cabinet.Server.Server.Logging;
using PrivaVia.Cabinet.Server.Server.Mail.PermissionManagement;
using PrivaVia.Cabinet.Server.Server.Objections;
using PrivaVia.Cabinet.Server.Server.Search;
using PrivaVia.Cabinet.Server.Server.Search.Utility;
using PrivaVia.Cabinet.Server.Server.Utility.ContactPerson;
using PrivaVia.Cabinet.Server.Server.Utility.Qvalidation;
using PrivaVia.Common;
using PrivaVia.Compiler.Extensions;
using PrivaVia.CompilerGenerator.Common.Model;
using PrivaVia.ContactPerson;
using PrivaVia.CoreDomain.Search;
using PrivaVia.CoreDomain.Search.ActiveDirectory;
using PrivaVia.Csv;
using PrivaVia.Data;
using PrivaVia.Domain.History;
using PrivaVia.EmailReceipt.Common;
using PrivaVia.F2.AcosEmailRouterService.Objects;
using PrivaVia.F2.Api.WebLib.Microsoft.AspNetCore.Mvc;
using PrivaVia.F2.Businesslogic.Archivist;
using PrivaVia.F2.Businesslogic.len;
using PrivaVia.F2.CodeTable.Common;
using PrivaVia.F2.CodeTable.DataAccess.QueryableViews;
using PrivaVia.F2.DataAccess.F2Feature;
using PrivaVia.F2.DataAccess.PlateInfo;
using PrivaVia.F2.Domain.ArchivistMapper;
using PrivaVia.F2.Domain.F2TaskInfo;
using PrivaVia.F2.Domain.Remote;
using PrivaVia.F2.DomainService;
using PrivaVia.F2.Feature.FieldAuthoritative;
using PrivaVia.F2.Product.Settings.Common.SystemGroupsRolesUsers;
using PrivaVia.F2.Product.Settings.Common.SystemGroupsRolesUsers.DetailedModel;
using PrivaVia.F2.Product.Settings.Common.SystemGroupsRolesUsers.FilterParam;
using PrivaVia.F2.Product.Settings.Common.SystemGroupsRolesUsers.Model;
using PrivaVia.F2.Product.Settings.Common.UserPreferenceSettings;
using PrivaVia.F2.Product.TaskManagement.Common;
using PrivaVia.F2.Reporting.dOCUMENTS;
using PrivaVia.F2.Resources.BrregService.Models;
using PrivaVia.F2.SearchEngine;
using PrivaVia.F2.SearchEngine.Domain;
using PrivaVia.F2.Server.Security;
using PrivaVia.F2.SignalRMessages;
using PrivaVia.F2.SQLMetadata.Common;
using PrivaVia.F2.SQLMetadata.DataAccess;
using PrivaVia.F2.SQLMetadata.DataAccess.QueryableViews;
using PrivaVia.F2.Tembaa.Common;
using PrivaVia.Framework.Extensions;
using PrivaVia.Framework.Purge;
using PrivaVia.Framework.Services;
using PrivaVia.HiqCms.Api.Sdk;
using PrivaVia.IntIdMap;
using PrivaVia.IntIdMap.Common;
using PrivaVia.IntIdMap.Handlers.ExternalIdMapping;
using PrivaVia.IntIdMap.Types;
using PrivaVia.IO;
using PrivaVia.LogCorrelation.Client;
using PrivaVia.Mail.Data;
using PrivaVia.Mail.Data.Models.Filter;
using PrivaVia.Mail.EmailClient;
using PrivaVia.Mail.MailRetention;
using PrivaVia.MailIntegration.MailHandlers;
using PrivaVia.Marko;
using PrivaVia.Merge.Common;
using PrivaVia.Merge.DocumentMergeLogging;
using PrivaVia.Merge.DocumentMergeLogging.Extensions;
using PrivaVia.Merge.Expressions;
using PrivaVia.Microformat;
using PrivaVia.Mnotify;
using PrivaVia.Mnotify.DataAccess;
using PrivaVia.Mnotify.DataAccess.QueryableViews;
using PrivaVia.Models.Search;
using PrivaVia.Models.Search.Core;
using PrivaVia.Models.Search.ExtraMetadata;
using PrivaVia.NodeModel.Common.Search;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common.BusinessLogic.Search;
using PrivaVia.Product.F2.Common.CurrentUser.HttpContextCurrent;
using PrivaVia.Product.F2.Common.Discussion;
using PrivaVia.Product.F2.Common.EFormidling;
using PrivaVia.Product.F2.Common.Exceptions;
using PrivaVia.Product.F2.Common.Models.Enums;
using PrivaVia.Product.F2.Common.NodeModel;
using PrivaVia.Product.F2.Common.Parties.EmailReceipt;
using PrivaVia.Product.F2.Common.Parties.Logging.PartyRecipientInfo;
using PrivaVia.Product.F2.Common.Rolldown;
using PrivaVia.Product.F2.Common.Security.ExportUserHandler;
using PrivaVia.Product.F2.Entity.Common.Model;
using PrivaVia.Product.F2.Entity.Producer;
using PrivaVia.Product.F2.LookupPlugins.ContactPerson;
using PrivaVia.Product.F2.LookupPlugins.Contacts;
using PrivaVia.Product.F2.SelfService;
using PrivaVia.Product.F2.SelfService.Contracts.Dossiers;
using PrivaVia.Product.F2.SelfService.ResourceModels;
using PrivaVia.Product.F2.Server;
using PrivaVia.Product.F2.Server.Server.ApprovalProcess.Action;
using PrivaVia.Product.F2.Server.Server.DocV2.Conversion;
using PrivaVia.Product.F2.Server.Server.Micro;
using PrivaVia.Product.SDException;
using PrivaVia.Product.SDException.Common;
using PrivaVia.Product.SDException.Domain;
using PrivaVia.Rule.Compiler.Server;
using PrivaVia.Security.Common;
using PrivaVia.Security.Oauth;
using PrivaVia.Security.Oauth.Client;
using PrivaVia.Service.Contracting;
using PrivaVia.SimpleEmail;
using PrivaVia.SimpleEmail.Common;
using PrivaVia.SimpleEmail.Common.EmailBulkSend;
using PrivaVia.SimpleEmail.Common.RfcExceptions;
using PrivaVia.SimpleEmail.EmailSending;
using PrivaVia.SimpleEmail.Exceptions;
using PrivaVia.SimpleEmail.Factories;
using PrivaVia.SimpleEmail.Policies;
using PrivaVia.SMS;
using PrivaVia.SMS.Common.Model;
using PrivaVia.SsrsFramework;
using PrivaVia.Storage.Client;
using PrivaVia.Tokenizer;
using PrivaVia.TypeConverter;
using PrivaVia.UILabel;
using PrivaVia.UILabel.DataAccess.QueryableViews;
using PrivaVia.UILabel.DataAccess.SubscriptionMetaDataStore;
using PrivaVia.UILabel.Messages;
using PrivaVia.UILabel.Servers;
using PrivaVia.Utility;
using PrivaVia.Utility.Extensions;
using PrivaVia.Utility.Html;
using PrivaVia.Utility.IO;
using PrivaVia.Utility.Threading;
using PrivaVia.Utility.Web;
using PrivaVia.Validation;
using PrivaVia.WebLib.DataModels;
using CuttingEdge.Conditions;
using PrivaVia.Pdf.Common;
using PrivaVia.Key.Vault.Handler;
using PrivaVia.SelfService.Security;
using PrivaVia.F2.Resources.Model;
using PrivaVia.Archivist.Helpers.ArchivistAPI;
using PrivaVia.Archivist.Helpers.Models.Archivist;
using PrivaVia.Archivist.Helpers.Models.Archivist.ArchiveRecord;
using PrivaVia.Archivist.Helpers.Models.Archivist.ArchiveRecord.CreateArchiveRecord;
using PrivaVia.Archivist.Helpers.Models.Archivist.Document;
using PrivaVia.Archivist.Helpers.Models.Archivist.Response;
using PrivaVia.Archivist.Helpers.Models.Archivist.Series;
using PrivaVia.Cabinet.DataAccess.CustomerSettings;
using PrivaVia.Cabinet.DataAccess.Migrations.SqlDataAccessProvider.SearchDatabase;
using PrivaVia.Cabinet.Equipment.AutomaticApproval;
using PrivaVia.Cabinet.Equipment.ExternalDocumentStorage;
using PrivaVia.Cabinet.Equipment.HistoryLogging.Log;
using PrivaVia.Cabinet.Equipment.OutputDistribution.KonPDF.DataAccess.SqlDataAccessProvider;
using PrivaVia.Cabinet.Equipment.OutputDistribution.KonPDF.Queue.Dto;
using PrivaVia.Cabinet.Never.Server.Server.Tests.Core;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.Handlers;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.Utilities.ApprovalProcessUtility;
using PrivaVia.Cabinet.Server.Server.ArchiveRecord;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierLogging;
using PrivaVia.Cabinet.Server.Server.F2.TaskMigration;
using PrivaVia.Cabinet.Server.Server.IorSync;
using PrivaVia.Cabinet.Server.Server.Mail.EmailHandling;
using PrivaVia.Cabinet.Server.Server.Mail.MailNotification.CustomNotification;
using PrivaVia.Cabinet.Server.Server.Mail.MailReceiveHandlers.Core;
using PrivaVia.Cabinet.Server.Server.Mail.MailTemplates;
using PrivaVia.Cabinet.Server.Server.Mail.StatusLog;
using PrivaVia.Cabinet.Server.Server.MessageLog.LogSubscription;
using PrivaVia.Cabinet.Server.Server.MessageLog.OperationalStatus;
using PrivaVia.Cabinet.Server.Server.Migration.ODA;
using PrivaVia.Cabinet.Server.Server.Notification.EsdhPartyEmail;
using PrivaVia.Cabinet.Server.Server.Notification.Notifications.Factory;
using PrivaVia.Cabinet.Server.Server.PartyExternalOrgLookup.RecipientStampHarvester;
using PrivaVia.Cabinet.Server.Server.PlateInfoService;
using PrivaVia.Cabinet.Server.Server.ScriptingAPI;
using PrivaVia.Cabinet.Server.Server.SearchDatabase.DTO;
using PrivaVia.Cabinet.Server.Server.Security.SecuritySettings;
using PrivaVia.Cabinet.Server.Server.Tasks;
using PrivaVia.Cabinet.Server.Server.Tasks.Ding;
using PrivaVia.Cabinet.Server.Server.Tasks.TaskWorkflowManager;
using PrivaVia.Cabinet.Server.Server.TaskService;
using PrivaVia.Cabinet.Server.Server.TaskTriggerMessage;
using PrivaVia.Cabinet.Server.Server.TaskTriggerMessage.MessageHandlers;
using PrivaVia.Cabinet.Server.Server.Utility.DocumentMigration;
using PrivaVia.Cabinet.Server.Server.Utility.Filter;
using PrivaVia.Cabinet.Server.Server.Utility.FilterUtility.Search;
using PrivaVia.Cabinet.Server.Server.Utility.FrabricLogging;
using PrivaVia.Cabinet.Server.Server.Utility.Tokenizer;
using PrivaVia.Cabinet.Server.Server.Utility.Validation;
using PrivaVia.Cabinet.Server.Server.Utility.WordAddIn;
using PrivaVia.Cabinet.Server.Server.Validation;
using PrivaVia.Cabinet.Utility.Encryption;
using PrivaVia.CaseFile.Common;
using PrivaVia.CaseFile.Common.Extensions;
using PrivaVia.CaseFile.Context;
using PrivaVia.Castle.ExportHandlers.Common;
using PrivaVia.Commons.Clients.SignalRHubClient;
using PrivaVia.CompilerGenerator.DataAccess;
using PrivaVia.Core.Extensions;
using PrivaVia.Core.Logging;
using PrivaVia.CrossConcerns.Constants;
using PrivaVia.CrossConcerns.Events;
using PrivaVia.CrossConcerns.Models;
using PrivaVia.CrossConcerns.Service;
using PrivaVia.DataAccess.OpenData.Serializers.ParseObjects;
using PrivaVia.Events;
using PrivaVia.Events.EventSourcing.Message;
using PrivaVia.F2.Businesslogic.Applicaiton;
using PrivaVia.F2.Businesslogic.ArchiveRecordSync;
using PrivaVia.F2.Businesslogic.ArchiveRecordSync.ManifestGenerator;
using PrivaVia.F2.Businesslogic.Contacts.AgenedaReview;
using PrivaVia.F2.Businesslogic.Contacts.Person;
using PrivaVia.F2.Businesslogic.CustomerServices;
using PrivaVia.F2.Businesslogic.CustomerServices.CustomerUpdated;
using PrivaVia.F2.Businesslogic.CustomerServices.SendArchiveRecordClassification;
using PrivaVia.F2.Businesslogic.CustomerServices.SendEmailDocument;
using PrivaVia.F2.Businesslogic.CustomerServices.SendSms;
using PrivaVia.F2.Businesslogic.CustomerServices.UserCreated;
using PrivaVia.F2.Businesslogic.F2TaskEncoding;
using PrivaVia.F2.Businesslogic.FieldAuthoritative.Page;
using PrivaVia.F2.Businesslogic.Logging;
using PrivaVia.F2.Businesslogic.Notification.EsdhPartyEmail;
using PrivaVia.F2.Businesslogic.PublicDossier;
using PrivaVia.F2.Businesslogic.ScheduledTasks.ArchiveRecordClassificationTask;
using PrivaVia.F2.Businesslogic.ScriptingAPI;
using PrivaVia.F2.Businesslogic.Send.ReceiverManagement;
using PrivaVia.F2.Businesslogic.TotalInsightTask;
using PrivaVia.F2.Caching.BackChannelClearer;
using PrivaVia.F2.CodeTable.Common.DossierType;
using PrivaVia.F2.Common.Constants;
using PrivaVia.F2.ContactPerson.Common.ContactPerson;
using PrivaVia.F2.DataAccess.AccessRole;
using PrivaVia.F2.DataAccess.F2DocType;
using PrivaVia.F2.DataAccess.Query;
using PrivaVia.F2.Domain.Master;
using PrivaVia.F2.Domain.Message;
using PrivaVia.F2.EsdhParty.Common.BusinessLogic;
using PrivaVia.F2.EsdhParty.Common.Exceptions;
using PrivaVia.F2.EsdhParty.Common.ValueObjects;
using PrivaVia.F2.FlowQ.Jobs.ArchiveRecordClassification;
using PrivaVia.F2.FlowQ.Jobs.TotalInsight;
using PrivaVia.F2.Notification.API;
using PrivaVia.F2.Organization.Common.User.ValueObject;
using PrivaVia.F2.Organization.DossierCase;
using PrivaVia.F2.Outlook.Plugin.Common.Models;
using PrivaVia.F2.Product.Documents.Parties;
using PrivaVia.F2.Product.Settings.Common;
using PrivaVia.F2.Product.Settings.DataAccess.QueryableViews;
using PrivaVia.F2.ScheduledNotificationWorker.Fault;
using PrivaVia.F2.Server;
using PrivaVia.F2.Server.Feature.DossierAutoSave;
using PrivaVia.F2.Server.Feature.LegalEmail.API;
using PrivaVia.F2.Server.Feature.LegalEmail.Outbound;
using PrivaVia.F2.Server.Feature.LegalMail.Environment;
using PrivaVia.F2.Server.Feature.Signature.Core.AssertedRole;
using PrivaVia.F2.Server.Feature.Signature.Utility.Models;
using PrivaVia.F2.Service.Contract;
using PrivaVia.F2.UIRules.Common.ValueObject;
using PrivaVia.F2.UIRules.Core.Interface.Service;
using PrivaVia.F2.UIRules.DataAccess.Model;
using PrivaVia.F2.UIRules.DataAccess.Projection;
using PrivaVia.F2.UIRules.DataAccess.QueryModel;
using PrivaVia.F2.UIRules.Domain.ProductBacklog.Parties;
using PrivaVia.F2.UIRules.Domain.ProductBacklog.PartyTransformation;
using PrivaVia.F2.UIRules.Domain.ProductBacklog.Security;
using PrivaVia.F2.UIRules.Specification;
using PrivaVia.F2.UIRules.UseCases.MarkAsIceboxed;
using PrivaVia.Framework.Contract;
using PrivaVia.IntIdMap.Domain;
using PrivaVia.MailIntegration.Domain.Model;
using PrivaVia.MailIntegration.Specification.Mail;
using PrivaVia.MailIntegration.UseCase.HandleMailError;
using PrivaVia.NgDP.Common;
using PrivaVia.Notification.Business;
using PrivaVia.OutputManager.Core.Features.DocumentSendingFeature.Gateways;
using PrivaVia.OutputManager.Server.Features.Kon.PersonalControl;
using PrivaVia.Product.SDException.DataAccess;
using PrivaVia.Product.SDException.Messages;
using PrivaVia.SyncModule.Common.Model;
using PrivaVia.Signature.HandleMessages.SendQueue;
using Rebus.Bus;
using PrivaVia.DataProtection;
using PrivaVia.DataAccess.Tools;
using PrivaVia.Features.FBix.HandleExport.Generic.DataProducer;
using PrivaVia.Features.FBix.HandleExport.Generic.Merge;
using PrivaVia.Html;
using PrivaVia.MailIntegration.UseCase.DownloadFileFromMail;
using PrivaVia.F2.DataAccess.Dossier;
using PrivaVia.F2.Domain.Mail;
using PrivaVia.AttributeDecorator;
using PrivaVia.F2.Domain.Party;
using PrivaVia.F2.Resources.Common.Presenters;
using PrivaVia.F2.Domain.Search;
using PrivaVia.F2.Autoinstall.Common.Setting;
using PrivaVia.F2.DataAccess.CommunicationFormality;
using PrivaVia.F2.Common.ServiceReferences;
using PrivaVia.F2.Common.DocumentSignatureRole;
using PrivaVia.F2.Send.Common.Settings;
using PrivaVia.StringUtility.ReplaceFunctions;
using PrivaVia.F2.Domain.Acos;
using Rebus.Injection;
using Rebus.Retry.Simple;
using Rebus.Transport.InMem;
using PrivaVia.Cabinet.Server.Server.ArchiveRecord.DossierArchiving;
using PrivaVia.F2.Merge;
using PrivaVia.Product.F2.Server.Server.DocV2;
using PrivaVia.Product.F2.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.ArchiveRecord.DossierArchiving.Messages;
using PrivaVia.Cabinet.Server.Server.Importing.InboxSetting;
using PrivaVia.F2.ReportServicesManager.Common.Domain;
using PrivaVia.Cabinet.Server.Server.OpenDataPublication.Logging;
using PrivaVia.F2.SignalRMessages.Client.SignalRHubClient.Interfaces;
using PrivaVia.Cabinet.Server.Server.KeepInfo.PdfaSettings;
using PrivaVia.Cabinet.Server.Server.KeepInfo.PdfaSettings.ExemptFile;
using PrivaVia.Cabinet.Server.Server.PartyExternalOrgLookup.ErrorHandling;
using PrivaVia.F2.Product.Response;
using PrivaVia.SyncModule.ClientSDK;
using PrivaVia.Cabinet.Server.Server.Tasks.TaskModule;
using PrivaVia.Cabinet.Server.Server.CurrentUser.SCIM;
using PrivaVia.Cabinet.ArchivalPackage.Manifest.ArchivalPdfaExemptionReason;
using PrivaVia.Cabinet.ArchivalPackage.Manifest.ArchivalPdfaExemptionReason.Infrastructure.ArchivalPdfaExemptionReasonAppSettings;
using PrivaVia.Cabinet.Server.Server.RegulativFrist;
using PrivaVia.F2.Common.Focaccia;
using PrivaVia.F2.Common.Focaccia.CreatedByMapper;
using Rebus.Config;
using PrivaVia.DataAccess.Core.AccessControl.Tables;
using PrivaVia.MessageBus.Messages.DataAccess;
using PrivaVia.MessageBus.Messages.Core.ErrorHandling;
using PrivaVia.MessageBus.Messages;
using PrivaVia.MessageBus;
using PrivaVia.MessageBus.Infrastructure.HandlerActivator;
using PrivaVia.DataAccess.Core.Core.Tables;
using PrivaVia.DataAccess;
using PrivaVia.MessageBus.DataAccess;
using Rebus.Retry.FailFast;
using PrivaVia.Product.Shared.Contract;
using PrivaVia.MessageBus.Messages.GroupSettings;
using PrivaVia.EFormidling.Core.Types;
using PrivaVia.EFormidling.Core.StandardMessageBodies;
using System.ServiceModel;
using OutputManager.Messages.ServiceContract;
using PrivaVia.F2.Contract.SsrsFramework;
using PrivaVia.F2.BusinessModel.SsrsFramework;
using PrivaVia.Cabinet.Server.Server.F2.Merge.SybFormMerge;
using PrivaVia.F2.AcosEmailRouterService.Messages;
using PrivaVia.Cabinet.Server.ErrorHandling;
using PrivaVia.HiqCms.Api.Sdk.Client;
using PrivaVia.TinyX.Core;
using PrivaVia.Cabinet.Server.Server.CaseFile.AgendaReview;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierLogging.DataAccess.SqlDataAccessProvider;
using PrivaVia.Cabinet.Server.Server.Equipment.Utility;
using PrivaVia.F2.AccessRoles;
using PrivaVia.F2.UIRules.Common.Value;
using PrivaVia.Cabinet.Server.Server.Outlook.Customs;
using PrivaVia.MessageBus.Extensions;
using PrivaVia.ACL.Common.Enum.F2AccessMatrix;
using PrivaVia.Cabinet.Server.Server.DataSource.Cache;
using PrivaVia.Product.F2.Common.Focaccia;
using PrivaVia.Cabinet.Server.Server.Importing.MessageRouter.Receiver;
using PrivaVia.ACL.Common.Enum.F2AccessMetaData;
using PrivaVia.Framework.Environment.Configuration.ApplicationSettings;
using PrivaVia.F2.DataAccess.UserPreference;
using PrivaVia.F2.Domain.Outlook;
using PrivaVia.F2.Outlook.AppContract.Server;
using PrivaVia.DataAccess.OpenData.Serializers.ParseObjects.RecordBases;
using PrivaVia.Cabinet.Server.Server.Utility.DossierEdit;
using PrivaVia.F2.Send.Common;
using StringUtility;
using PrivaVia.F2.VirusScanner.HandlingService.Configuration;
using PrivaVia.Core.Identity;
using PrivaVia.Product.ActiveDirectory.Common;
using PrivaVia.Cabinet.Server.Server.MessageLog.OperationalStatus.RecurringSchedule;
using PrivaVia.Cabinet.Server.Server.MessageLog.OperationalStatus.DataAccess;
using PrivaVia.Cabinet.Server.Server.TaskTriggerMessage.MessageHandlers.TaskTriggerMessages;
using PrivaVia.F2.SelfService.Contracts.Common.ResourceModels.Mail;
using PrivaVia.Framework.Business;
using PrivaVia.DataAccess.OpenData.Serializers.ParseObjects.Serializers;
using PrivaVia.Cabinet.Server.Server.Utility.TranslationHelper;
using static PrivaVia.F2.Source.Server.Server.Cabinet.DataAccess;
using PrivaVia.F2.UIRules.DataAccess.DatabaseQueryService;
using PrivaVia.Domain.Serialization;
using PrivaVia.Commons.Services;
using PrivaVia.Core.Serialization;
using PrivaVia.Core.Infrastructure.DataAccess.Serializers.ParseObjects.Serializers;
using PrivaVia.Cabinet.Server.Server.Mail.MailReceiveHandlers.Core.FlowQEvents;
using PrivaVia.Product.F2.Server.Server;
using DocumentFormat.OpenXml;
using System.Resources;
using PrivaVia.EFormidling.Client.TestHelpers.Constants;
using PrivaVia.Commons.Contracts;
using PrivaVia.EFormidling.Client.TestHelpers;
using PrivaVia.F2.BackChannelClearer.Messages;
using PrivaVia.EFormidling.Client.Model;
using PrivaVia.Cabinet.Server.Server.Utility.DocumentMigration.QueryableViews;
using PrivaVia.Cabinet.Server.Server.Utility.DocumentMigration.PlainView;
using PrivaVia.F2.Resources.Model.UI.Identity;
using PrivaVia.Cabinet.Server.Server.Outlook;
using PrivaVia.Framework.Domain;
using PrivaVia.Framework.Multitenancy;
using PrivaVia.F2.Must.Contracts;
using PrivaVia.F2.Aco.Contracts.Response;
using PrivaVia.F2.Resources.BrregService.DataAccess;
using PrivaVia.F2.Resources.BrregService.DataAccess.ClientCertificate;
using PrivaVia.F2.Must.Contracts.Command.DossierReviewDate.CreateDossierReviewDate;
using PrivaVia.F2.Server.TotalInsight.Api.GraphQl.DataAccess.Tables;
using PrivaVia.Cabinet.Server.Server.Mail.MailReceiveHandlers.Core.DomainEvents;
using PrivaVia.F2.DataAccess.YoavarendeRegel;
using System.ServiceModel.Channels;
using PrivaVia.Rule.Compiler.Contracts;
using PrivaVia.Rule.Compiler.Business.TranslationHelper;
using PrivaVia.Rule.Compiler.Business.Infrastructure;
using System.Runtime.CompilerServices;
using PrivaVia.Rule.Compiler.Core.Infrastructure.CodeGenerator.Definitions.General;
using Document = PrivaVia.Product.F2.Common.Document;
using PrivaVia.RuleCompiler.ExecuteTask.Business;
using PrivaVia.Cabinet.Nexus.Api.Controllers.Dossier;
using PrivaVia.F2.BusinessModel.OpenData;
using PrivaVia.F2.Common.Models.OpenData;
using BigInteger = PrivaVia.IntIdMap.Common.BigInteger;
using PrivaVia.Core.Identity.Localization;
using PrivaVia.Wcf.Common;
using PrivaVia.Core.Exceptions;
using PrivaVia.MessageBus.Infrastructure;
using PrivaVia.MessageBus.Extensions.RouteRegistry.Abstractions;
using Newtonsoft.Json.Serialization;
using PrivaVia.Cabinet.Server.Server.Mail.Service.RepeatingSendIfNeeded;
using Antlr4.StringTemplate.Misc;
using Antlr4.StringTemplate.Compiler;
using PrivaVia.F2.Aco.Server.BusinessLogic;
using PrivaVia.F2.Aco.Server.Server.Feature.Aco.BusinessLogic;
using PrivaVia.F2.Aco.Server.BusinessLogic;
using Path = System.IO.Path;
using PrivaVia.Cabinet.Server.Server.Mail.MailReceiveHandlers.Core.DomainEvents.Stamp;
using PrivaVia.Cabinet.Server.Server.OpenDataPublication.Context.JsonDtos;
using PrivaVia.EFormidling.Core.StandardMessageBodies.Package;
using PrivaVia.EFormidling.Core.StandardMessageBodies.Document;
using PrivaVia.EFormidling.Core.StandardMessageBodies.BusinessDocument.RegisteredInformation;
using PrivaVia.EFormidling.Core.StandardMessageBodies.BusinessDocument;
using PrivaVia.DataAccess.Tools.HandlerActivator;
using PrivaVia.Cabinet.Server.Server.Color;
using PrivaVia.F2.ConfirmationDocumentControl.Core.Core.Api.ConfirmationDocumentService;
using PrivaVia.F2.ConfirmationDocumentControl.Core.Core.Infrastructure.Registry;
using PrivaVia.F2.SelfService.Security.Extension;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.Actions.Decision.FaasApprovalProcess;
using System.Threading.Channels;
using PrivaVia.MessageBus.Mediator;
using PrivaVia.F2.FileTransfer.Common.Extensions;
using System.Text.Json;
using PrivaVia.Product.F2.API.Client;
using PrivaVia.Product.F2.CuttingEdge.BewSignering.Bew.Client.Models;
using PrivaVia.F2.Key.Vault.Models;
using PrivaVia.F2.Index.Api.Client;
using PrivaVia.Cabinet.Server.Server.Utility.NavisionConversion;
using PrivaVia.F2.ProductDependency.Client;
using PrivaVia.Cabinet.Server.Server.Utility.DossierSearch;
using PrivaVia.F2.SingletonManager.Domain.Base;
using PrivaVia.Cabinet.Nexus.Api.Controllers.Common;
using PrivaVia.F2.SingletonManager.Domain.DossierProcedure;
using PrivaVia.Cabinet.Server.Server.PartyExternalOrgLookup.DataAccess;
using PrivaVia.F2.SingletonManager.Domain.Base.DataAccess;
using PrivaVia.F2.SingletonManager.Domain.Metadata;
using PrivaVia.F2.SingletonManager.Domain.Metadata.Conventions;
using PrivaVia.F2.SingletonManager.Domain.UniqueInstance;
using PrivaVia.F2.SingletonManager.Domain.UniqueInstance.DataAccess;
using PrivaVia.F2.SingletonManager.DossierProcedure.Api.Contracts;
using PrivaVia.F2.SingletonManager.Domain;
using PrivaVia.F2.SingletonManager.Domain.Contract;
using PrivaVia.Cabinet.Server.Server.Comparators;
using PrivaVia.Cabinet.Server.Server.UserSettings;
using PrivaVia.F2.Core.Error;
using PrivaVia.Cabinet.Server.Server.BackwardCompatible;
using PrivaVia.Cabinet.Server.Server.Utility.DataAccessModels.TableHandlers;
using PrivaVia.F2.AccessProvider.Common;
using PrivaVia.F2.Security;
using PrivaVia.Cabinet.Server.Server.Utility.ContactPerson.ContactPerson;
using PrivaVia.Cabinet.Server.Server.Utility.ContactPerson.Employee;
using PrivaVia.F2.Send.Common.Settings.AutoSignature;
using PrivaVia.Domain;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler
    {
        /*------------------------------------------------------------------------*
        *
        *
        *      PUBLIC METHODS
        *
        *
        *------------------------------------------------------------------------*/

        #region Public methods

        #region New methods for approval process document

        /// <summary>
        /// Sets an Approval Process Document.
        /// Criterium for how the content of the document is selected:
        /// If forcedDocumentText is populated, that is used as document text.
        /// Else, if fileName is equal to ApprovalProcessUtility.BlankApprovalProcessDocumentTitle, the document is populated with empty content.
        /// Else, we look for the specified fileName in the F2 template directory. If this fails the document is populated with empty content.
        /// </summary>
        /// <param name="dossierNodeId"></param>
        /// <param name="fileName"></param>
        /// <param name="language"></param>
        /// <param name="forcedDocumentText">Forced document text, used in migration of document to read these values out of arkibasen instead of having to provide a file in the template directory.</param>
        public void SetApprovalProcessDocument(long dossierNodeId, string fileName, string language, string forcedDocumentText = null)
        {
            // The dossier is read before the content is chosen because its data feeds the merge
            // fields below.
            var dossier = Read(dossierNodeId, true);

            // Content source priority: forced text first, then the blank template for the blank
            // title, then the named template file. If the file cannot be read, the blank template
            // is used after a warning, so this method never fails on a missing template.
            string content = null;
            if (forcedDocumentText != null)
            {
                content = forcedDocumentText;
            }
            else if (fileName == ApprovalProcessUtility.BlankApprovalProcessDocumentTitle)
            {
                content = GetEmptyApprovalProcessDocumentTemplateString();
            }
            else
            {
                try
                {
                    content = F2HtmlTemplateHandler.GetApprovalProcessDocumentContent(fileName);
                }
                catch (Exception e)
                {
                    logger.WarnFormat("Could not read Approval Process Document Content from file: {0}, error: {1}", fileName, e.Message);
                    content = GetEmptyApprovalProcessDocumentTemplateString();
                }
            }

            // The boolean flags select which parts of the dossier become merge fields. Their order
            // must match the ExtractMergeData signature.
            var dataToBeUsed = new DossierMergeDataExtractor().ExtractMergeData(dossier, false, false, true, true, false, true, false, true, null, false, null);

            // With this setting on, date merge values are shortened to the short date string
            // before merging, so merged text shows dates without a time part.
            if (MergeFieldAppSettings.TruncateDateMergeFields.Value)
                dataToBeUsed = DocumentMergeHelper.AllDatesToShortDateString(dataToBeUsed);

            // Merge runs before the HTML fix-up, so merged values become part of the text that
            // gets normalised and styled.
            content = PrivaVia.StringUtility.TextMerge.Merge(content, dataToBeUsed, true);

            string style = F2HtmlTemplateHandler.GetEditorStyleTemplate();
            // The editor style is embedded and the content is declared as UTF-8. The UTF-8 bytes
            // with BOM on the next line must agree with that declaration.
            content = HtmlUtil.FixHtmlAndAddHtmlPrefix(content, true, string.Empty, style, System.Text.Encoding.UTF8);
            var contentBytes = EncodingUtility.GetBytesForUTF8WithBOM(content);
            // The MD5 is computed over exactly the bytes that are stored, BOM included.
            string contentMd5 = Document.ContentMd5(contentBytes);

            // At most one approval process document per dossier is expected. If one exists, it
            // gets a new version instead of a second document being created.
            var existingDocument = DocHandler.GetApprovalProcessDocument(dossierNodeId, CurrentUserInfo);

            // Version-up and save to disk
            if (existingDocument != null)
            {
                // The version number is raised on the object before it is passed, so
                // CreateDocumentVersion stores the content under the next version.
                existingDocument.Version += 1;
                DocHandler.CreateDocumentVersion(existingDocument, contentBytes, contentMd5, CurrentUserInfo, false, false);
            }
            else
            {
                var doc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                {
                    Size = contentBytes.Length,
                    DisplayIndex = null,
                    Name = _("ApprovalProcessDocument"),
                    FileExtension = ".html",
                    F2DocumentType = F2DocumentType.ApprovalProcessDocument,
                    Language = language
                };

                // A new approval process document is placed at the top of the dossier.
                DocHandler.CreateDocument(doc, contentBytes, contentMd5, dossierNodeId, CurrentUserInfo, false, 0, true, false, NodeHandler.DocumentInsertPosition.Top);
            }
        }

        
        #endregion

        /// <summary>
        /// WARNING: Looses all style and attachments.
        /// It is recommended to use create dossier with attachments instead.
        /// </summary>
        /// <param name="uinf"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="doHtmlize"></param>
        /// <param name="caseNodeId"></param>
        /// <param name="receivers"></param>
        /// <param name="isPrivate"></param>
        /// <returns></returns>
        public long CreateBasicDossier(UserInfo uinf, string title, string content, bool doHtmlize = true, long? caseNodeId = null, List<EsdhParty> receivers = null, DossierOperations.DeliveryTypes deliveryType = DossierOperations.DeliveryTypes.NONE, bool isPrivate = false)
        {
            // Content must not be null because Htmlize and the encoding step work on it directly.
            // An empty string is allowed.
            Condition.Requires(content, "content").IsNotNull();
            // The dossier is created first because the document below needs its node id as parent.
            // Receivers may be null; the other party lists are empty.
            long dossierNodeId = CreateNewEmptyDossier(title,
                                                       receivers,
                                                       new List<EsdhParty>(),
                                                       new List<EsdhParty>(),
                                                       caseNodeId,
                                                       false,
                                                       false,
                                                       false,
                                                       isPrivate,
                                                       null,
                                                       false,
                                                       null,
                                                       default(AttachType),
                                                       null,
                                                       false,
                                                       null,
                                                       false,
                                                       false,
                                                       false,
                                                       null,
                                                       false,
                                                       null,
                                                       false,
                                                       deliveryType,
                                                       false,
                                                       EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
                                                       true);

            // With doHtmlize off, the caller must already supply HTML, since the result is still
            // given an HTML encoding declaration and stored as .html.
            string modifiedContent = doHtmlize ? Htmlize(content) : content;
            // The declared encoding is set to UTF-8 to match the UTF-8 bytes with BOM produced
            // next.
            modifiedContent = HtmlEncodingUtility.SetEncodingInHtml(content: modifiedContent, encoding: System.Text.Encoding.UTF8);
            var bytes = EncodingUtility.GetBytesForUTF8WithBOM(modifiedContent);
            // Create the F2Document
            string md5 = Document.ContentMd5(bytes);
            var doc = new Document(uinf.Login, uinf.StaffId)
            {
                Name = _("DossierDocument"),
                FileExtension = ".html",
                F2DocumentType = F2DocumentType.DossierDokument
            };

            DocHandler.CreateDocument(doc,
                                      bytes,
                                      md5,
                                      dossierNodeId,
                                      uinf,
                                      false,
                                      0,
                                      true,
                                      false,
                                      NodeHandler.DocumentInsertPosition.Top);
            return dossierNodeId;
        }

        /// <summary>
        /// Wraps plain text in body and then html tags. For example, "Hi" becomes
        /// "&lt;html&gt;&lt;body&gt;Hi&lt;/body&gt;&lt;/html&gt;". Only the exact lowercase literal
        /// tags are recognised, and a tag is added when either its opening or closing form is
        /// missing.
        /// </summary>
        private static string Htmlize(string content)
        {
            if (!content.Contains("<body>") || !content.Contains("</body>"))
            {
                content = "<body>" + content + "</body>";
            }

            if (!content.Contains("<html>") || !content.Contains("</html>"))
            {
                content = "<html>" + content + "</html>";
            }

            return content;
        }

        public Document SwitchDossierDocument(long dossierNodeId, string text, string fileExtension)
        {
            // The dossier is read with the same second argument as in SetApprovalProcessDocument
            // and TryUpdateDossierContent; UpdateDossierTitleAndContent reads it without one.
            var dossier = this.Read(dossierNodeId, true);
            if (dossier == null)
            {
                throw new ArgumentException("Dossier not found. NodeId: {0}");
            }
            var bl = new ServerDossierBusinessLogic(dossier);
            // Document locks are not ignored here (the argument is false), unlike
            // UpdateDossierTitleAndContent, which lets the caller choose.
            if (!bl.CanEditDocuments(false).Can)
            {
                throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.DocumentNoWriteAccess, _("The dossier document can't be edited."));
            }

            var doc = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDokument, this.CurrentUserInfo);
            if (doc == null)
            {
                throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.DocumentNotFound, _("Dossier document does not exist."));
            }
            // Working copies of the current document are removed before the new version is stored,
            // so an open working copy cannot overwrite the replaced content.
            new WorkingDocumentHandler().DeleteByDocumentNodeId(doc.NodeId);
            doc.Version += 1;
            doc.FileExtension = fileExtension;
            // Only HTML extensions get an encoding declaration. Other text is stored as UTF-8 with
            // BOM unchanged. The comparison is lower-cased, so ".HTML" counts as HTML.
            if (HtmlUtil.SupportedHtmlExtensions.Contains(fileExtension.ToLower()))
            {
                text = HtmlEncodingUtility.SetEncodingInHtml(text, System.Text.Encoding.UTF8);
            }
            var bytes = EncodingUtility.GetBytesForUTF8WithBOM(text);
            // Create the F2Document
            string md5 = Document.ContentMd5(bytes);
            DocHandler.CreateDocumentVersion(document: doc, data: bytes, md5: md5, userInfo: this.CurrentUserInfo, cSave: false, applyPostProcessingRule: false);
            // The document is re-read after versioning, so callers receive the stored state rather
            // than the in-memory object that was passed in.
            doc = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDokument, this.CurrentUserInfo);
            if (doc == null)
            {
                throw new ArgumentException("Dossier document not found. NodeId: {0}");
            }
            return doc;
        }

        public void UpdateDossierTitleAndContent(F2Dossier dossier, string title, string text, EsdhUserInfo uinf, bool doHtmlize = true, bool throwOnMissingDocument = false, bool ignoreDocumentsLocked = false)
        {
            // The stored dossier is re-read, so the passed object is used only for its NodeId. Its
            // other fields are ignored.
            var dos = this.Read(dossier.NodeId);
            if (dos == null)
            {
                throw new ArgumentException("Dossier not found. NodeId: {0}");
            }
            var bl = new ServerDossierBusinessLogic(dos, new ServerContextInformation(uinf));
            //Update the title if changed
            if (dos.Title != title)
            {
                var titleWrite = bl.CanEditTitle();
                if (!titleWrite)
                {
                    throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.NoWriteAccess, _("You are not allowed to change the title of this dossier"));
                }
            }
            // Both checks run before any write, so a refusal leaves both the title and the
            // document untouched.
            var res = bl.CanEditDocuments(ignoreDocumentsLocked);
            if (res.Cannot)
            {
                throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.DocumentNoWriteAccess, res.Message);
            }

            // The title and the node name are kept equal.
            dos.Title = title;
            dos.Name = title;
            this.Update(dos, null, null, null);

            // If the dossier has no dossier document, the text is silently dropped unless
            // throwOnMissingDocument is set. The title update above has already been saved either
            // way.
            var doc = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDokument, uinf);
            if (doc != null)
            {
                doc.Version += 1;
                // The extension is forced to .html whatever the previous one was, matching the
                // HTML encoding applied below.
                doc.FileExtension = ".html";
                string modifiedText = doHtmlize ? Htmlize(text) : text;
                modifiedText = HtmlEncodingUtility.SetEncodingInHtml(content: modifiedText, encoding: System.Text.Encoding.UTF8);
                var bytes = EncodingUtility.GetBytesForUTF8WithBOM(modifiedText);

                // Create the F2Document
                string md5 = Document.ContentMd5(bytes);
                DocHandler.CreateDocumentVersion(document: doc, data: bytes, md5: md5, userInfo: uinf, cSave: false, applyPostProcessingRule: false);
            }
            else if (throwOnMissingDocument)
            {
                throw new ValidationException($"Cannot update the Text of dossier with id {dossier.NodeId}, because it contains no Dossier Document");
            }
        }

        /// <summary>
        /// Any obstacle makes this return false instead of throwing: a missing dossier, no edit
        /// right, no dossier document, or a blocked new version. True means a new version was
        /// written.
        /// </summary>
        public bool TryUpdateDossierContent(long dossierNodeId, string text, bool doHtmlize)
        {
            var dossier = Read(dossierNodeId, true);
            if (dossier == null)
                return false;

            var serverDossierBusinessLogic = new ServerDossierBusinessLogic(dossier);
            var result = serverDossierBusinessLogic.CanEditDocuments(false);
            if (result.Cannot)
                return false;

            var dossierDocument = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDokument, CurrentUserInfo);
            if (dossierDocument == null)
                return false;

            // This check is made before the version number is raised, so a refused attempt leaves
            // the document object unchanged.
            if (!DocHandler.IsCreateNewDocumentVersionPossible(dossierDocument, CurrentUserInfo,false))
            {
                return false;
            }

            dossierDocument.Version += 1;
            dossierDocument.FileExtension = ".html";
            string modifiedText = doHtmlize ? Htmlize(text) : text;
            modifiedText = HtmlEncodingUtility.SetEncodingInHtml(content: modifiedText, encoding: System.Text.Encoding.UTF8);
            var bytes = EncodingUtility.GetBytesForUTF8WithBOM(modifiedText);

            // Create the F2Document
            string md5 = Document.ContentMd5(bytes);
            DocHandler.CreateDocumentVersion(document: dossierDocument,
                                             data: bytes,
                                             md5: md5,
                                             userInfo: CurrentUserInfo,
                                             cSave: false,
                                             applyPostProcessingRule: false);
            return true;
        }


        /// <summary>
        /// Copies the dossier documents and attached dossiers to the specified target
        /// </summary>
        /// <param name="fromDossierNodeId">Source dossier node id</param>
        /// <param name="toDossierNodeId">Target dossier node id</param>
        /// <param name="copySpecialDocument">The dossier dokument and the main document</param>
        /// <param name="copyAttachedDocuments">Attached documents (the legal documents)</param>
        /// <param name="excludeExternalRequisitionXml">If set to true the external requisition xml should not be copied</param>
        /// <param name="copyMultibleDossiers">If multiple dossiers are being created at the same time, in that case all existing attachments are to be moved up for each created dossier</param>
        /// <param name="copyFormatOptionsToAttachedDossiersDocuments">Also copies format options to the dossier's attached dossiers' documents</param>
        private void CopyDossierDocuments(long fromDossierNodeId, long toDossierNodeId, bool copySpecialDocument, bool copyAttachedDocuments, bool excludeExternalRequisitionXml, bool copyMultibleDossiers, bool copyFormatOptionsToAttachedDossiersDocuments = false)
        {
            Document[] docs = this.DocHandler.GetChildrenDocuments(fromDossierNodeId, false, false, CurrentUserInfo);
            string[] exceptFileNames = RequisitionAppSettings.ExcludeXMLFileNamePrefix.Value;

            Dictionary<long, long> documentIdMapping = new Dictionary<long, long>();

            foreach (Document doc in docs)
            {
                // Capture the id before copying, because the copy call replaces doc.DocumentId
                // with the new document's id. Old id to new id pairs are collected here for the
                // attached dossier and format option copies below.
                long originalDocumentId = doc.DocumentId;

                // The approval process document is never copied by this method, whatever the flags
                // say. DuplicateDossierDocuments is the path that can copy it.
                if (doc.F2DocumentType == F2DocumentType.ApprovalProcessDocument)
                {
                    // The Approval Process Document should only be copied when explicitly needed.
                    // This should happen under seldom circumstances, so we do not output log messages on this.
                    continue;
                }

                // Linked mail documents are copied whether or not copyAttachedDocuments is set,
                // and always to the bottom.
                if (doc.IsLinkedMailDocument)
                {
                    doc.Name = this.DocHandler.GetCleanedName(doc.Name);
                    this.DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: toDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Bottom, logDocCopied: true);
                    // Dictionary.Add throws on a duplicate key, so each source document id must be
                    // mapped at most once. A document that is both a linked mail document and
                    // DossierDokument or Main reaches both Add calls.
                    documentIdMapping.Add(originalDocumentId, doc.DocumentId);
                }
                else if (copyAttachedDocuments)
                {
                    if (MailUtility.IsLegalMailAttachmentType(doc.F2DocumentType) == true)
                    {
                        //exclude the generated xml from external requisitions
                        if (!(excludeExternalRequisitionXml == true && doc.FileExtension == ".xml") || !exceptFileNames.Any(p => doc.Name.Trim().StartsWith(p.Trim())))
                        {
                            doc.Name = this.DocHandler.GetCleanedName(doc.Name);
                            // When several dossiers are created at once, attachments go to the
                            // bottom, so each new dossier keeps the existing attachment order
                            // instead of pushing the newest to the top.
                            this.DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: toDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: copyMultibleDossiers ? NodeHandler.DocumentInsertPosition.Bottom : NodeHandler.DocumentInsertPosition.Top, logDocCopied: true);
                            documentIdMapping.Add(originalDocumentId, doc.DocumentId);
                        }
                    }
                }

                //If this is a copy of a dossier, the documents must be re- registered to the dossier and the dossier document must be recreated
                if (copySpecialDocument == false)
                {
                    continue;
                }

                if (doc.F2DocumentType == F2DocumentType.DossierDokument || doc.F2DocumentType == F2DocumentType.Main)
                {
                    //If the doc is an email we need to extract the email to a html file and create a new doc 
                    if (doc.FileExtension == ".msg" || doc.FileExtension == ".eml")
                    {
                        //Generate a html file from the email
                        var fileName = Path.Combine(System.IO.Path.GetTempPath(), Path.GetRandomFileName() + ".html");
                        System.Text.Encoding encoding;
                        Product.F2.Common.SimpleEmail email;
                        var genStatus = this.MailHandler.ExtractToHtmlFile(doc.NodeId, doc.Version, CurrentUserInfo, null, fileName, out encoding, out email);
                        if (genStatus)
                        {
                            var data = File.ReadAllBytes(fileName);
                            var md5 = Document.ContentMd5(data);
                            //Create a new doc to copy to
                            Document newDoc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
                            newDoc.FileExtension = ".html";
                            newDoc.Name = this.DocHandler.GetCleanedName(doc.Name);
                            newDoc.SetContentFromFile(localPath: fileName);
                            newDoc.F2DocumentType = doc.F2DocumentType;

                            this.DocHandler.CreateDocument(newDoc, data, md5, toDossierNodeId, CurrentUserInfo, false, 0, true, false, NodeHandler.DocumentInsertPosition.Bottom);
                            File.Delete(fileName);
                        }
                    }
                    else
                    {
                        doc.Name = this.DocHandler.GetCleanedName(doc.Name);
                        this.DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: toDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Bottom, logDocCopied: true);
                        documentIdMapping.Add(originalDocumentId, doc.DocumentId);
                    }
                }
            }

            // Attached dossiers are copied after the loop so that documentIdMapping holds every
            // copied document before Copy uses it to relink them.
            if (copyAttachedDocuments)
            {
                AttachedDossierHandler adh = new AttachedDossierHandler();
                var attached = adh.Read(fromDossierNodeId);
                foreach (var ad in attached)
                {
                    adh.Copy(ad, toDossierNodeId, documentIdMapping);
                }
            }

            // This runs last for the same reason: the format options are keyed through the
            // completed old-to-new document id mapping.
            if (copyFormatOptionsToAttachedDossiersDocuments)
            {
                this.CopyFormatOptionsToAttachedDocuments(fromDossierNodeId, toDossierNodeId, documentIdMapping);
            }
        }

        private void CopyFormatOptionsToAttachedDocuments(long fromDossierNodeId, long toDossierNodeId, Dictionary<long, long> documentIdMapping)
        {
            PrivaVia.Cabinet.Server.Server.Dossier.DocumentFormatOptionsHandler dfoHandler = new PrivaVia.Cabinet.Server.Server.Dossier.DocumentFormatOptionsHandler();
            PrivaVia.Cabinet.Server.Server.Dossier.DossierMailOptionsHandler dmoHandler = new PrivaVia.Cabinet.Server.Server.Dossier.DossierMailOptionsHandler();

            // The secure-send default is read with user id 0 and no context rather than for the
            // current user.
            bool sendSecureByDefault = this.F2UserSettingsHandler.GetSettingsForUser(0, null).SecureSend;

            this.CopyFormatOptionsFromDossier(dmoHandler, dfoHandler, documentIdMapping, fromDossierNodeId, toDossierNodeId, sendSecureByDefault);
        }


        /// <summary>
        /// Used only for reply dossiers. It does nothing if the dossier, its ReplyToDossier value
        /// or the replied-to dossier is missing.
        /// </summary>
        public void CopyOriginalDocumentsToDossier(long dossierId)
        {
            var dos = this.Read(dossierId);

            if (dos == null)
                return;

            if (!dos.ReplyToDossier.HasValue)
                return;

            var replyToDos = this.Read(dos.ReplyToDossier.Value, true);

            if (replyToDos == null)
                return;

            var documents = this.DocHandler.GetChildrenDocuments(replyToDos.NodeId, false, false, CurrentUserInfo);
            foreach (var doc in documents)
            {
                // Only Original documents that are not linked mail documents are copied, and they
                // go to the bottom.
                if (!doc.IsLinkedMailDocument && doc.F2DocumentType == F2DocumentType.Original)
                {
                    doc.Name = this.DocHandler.GetCleanedName(doc.Name);
                    this.DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: dos.NodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Bottom, logDocCopied: true);
                }
            }

            AttachedDossierHandler adh = new AttachedDossierHandler();
            var attached = adh.Read(replyToDos.NodeId);
            foreach (var ad in attached)
            {
                // Attached dossiers are copied without a document id mapping, so they keep their
                // original document references.
                adh.Copy(ad, dos.NodeId, documentIdMapping: null);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copy dossierdocuments from one to another dossier
        /// </summary>
        /// <param name="sourceDossierNodeId">Source dossierloccation</param>
        /// <param name="targetDossierNodeId">Target dossierlocation</param>
        /// <param name="logDocCopied">Should copying the document be logged to the historytable or not</param>
        /// <param name="copyApprovalProcessDocument">If true, the approval process document will also be copied</param>
        /// <param name="updateFiledByOnThese">The document that logs will be updated with 'filed by'</param>
        private void DuplicateDossierDocuments(long sourceDossierNodeId,
                                               long targetDossierNodeId,
                                               bool logDocCopied = true,
                                               bool copyApprovalProcessDocument = false,
                                               DocumentProvenance updateFiledByOnThese = DocumentProvenance.TargetDocuments,
                                               bool skipValidation = false)
        {
            // The second argument is true here but false in CopyDossierDocuments, so this list can
            // differ from the one used there. Entries may be null, which is why the lookups below
            // guard with "?." and "!= null".
            Document[] docs = this.DocHandler.GetChildrenDocuments(sourceDossierNodeId, true, false, CurrentUserInfo);

            Document sourceDossierDocumentForFiledByUpdating = docs.FirstOrDefault(d => d?.F2DocumentType == F2DocumentType.DossierDokument);
            Document sourceApprovalDocumentForFiledByUpdating = docs.FirstOrDefault(d => d?.F2DocumentType == F2DocumentType.ApprovalProcessDocument);

            // Take the snapshot before the copy loop. The copy call writes the new document's id
            // back into the object it is given (CopyDossierDocuments reads doc.DocumentId after
            // copying to get the new id). Without this snapshot, the source provenance branch
            // would update the copy instead of the source document.
            if (sourceDossierDocumentForFiledByUpdating != null)
            {
                // make a copy of the source dossier document so we can update filed by on it
                sourceDossierDocumentForFiledByUpdating = new Document(sourceDossierDocumentForFiledByUpdating);
            }

            if (sourceApprovalDocumentForFiledByUpdating != null)
            {
                // make a copy of the source approval process document so we can update filed by on it
                sourceApprovalDocumentForFiledByUpdating = new Document(sourceApprovalDocumentForFiledByUpdating);
            }

            // Walk the source list backwards because every copy is inserted at the top of the
            // target. For source order A, B, C, the copies go in as C, then B above it, then A
            // above that, so the target ends up A, B, C, matching the source.
            for (int i = docs.Length - 1; i >= 0; i--)
            {
                // We skip approval process documents if copyApprovalProcessDocument is false
                if (docs[i].F2DocumentType == F2DocumentType.ApprovalProcessDocument && !copyApprovalProcessDocument)
                {
                    continue;
                }

                this.DocHandler.CopyDocumentToNodeInternal(document: docs[i], parentNodeId: targetDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Top, logDocCopied: logDocCopied);

            }

            // Re-read the target after copying to find the new dossier and approval documents. The
            // copied objects alone do not identify them by type, and only the first match of each
            // type is used.
            var targetDocs = DocHandler.GetChildrenDocuments(targetDossierNodeId, true, false, this.CurrentUserInfo);
            Document targetDossierDocument = targetDocs.FirstOrDefault(d => d != null && d.F2DocumentType == F2DocumentType.DossierDokument);
            Document targetApprovalProcessDocument = targetDocs.FirstOrDefault(d => d != null && d.F2DocumentType == F2DocumentType.ApprovalProcessDocument);

            Document dossierDocumentToUpdate;
            Document approvalProcessDocumentToUpdate;
            // TargetDocuments stamps FiledBy on the new copies. Any other provenance stamps it on
            // the source snapshots taken before the loop. If the chosen side has no such document,
            // no update happens.
            if (updateFiledByOnThese == DocumentProvenance.TargetDocuments)
            {
                dossierDocumentToUpdate = targetDossierDocument;
                approvalProcessDocumentToUpdate = targetApprovalProcessDocument;
            }
            else
            {
                dossierDocumentToUpdate = sourceDossierDocumentForFiledByUpdating;
                approvalProcessDocumentToUpdate = sourceApprovalDocumentForFiledByUpdating;
            }

            if (dossierDocumentToUpdate != null)
            {
                dossierDocumentToUpdate.FiledBy = CurrentUserInfo.StaffId;
                DocHandler.UpdateFiledBy(dossierDocumentToUpdate, CurrentUserInfo, skipValidation);
            }
            if (approvalProcessDocumentToUpdate != null)
            {
                approvalProcessDocumentToUpdate.FiledBy = CurrentUserInfo.StaffId;
                DocHandler.UpdateFiledBy(approvalProcessDocumentToUpdate, CurrentUserInfo, skipValidation);
            }

            // Attached dossiers are copied without a document id mapping, so their links are not
            // redirected to the duplicated documents.
            var adh = new AttachedDossierHandler();
            var attached = adh.Read(sourceDossierNodeId);
            foreach (var ad in attached)
            {
                adh.Copy(ad, targetDossierNodeId, documentIdMapping: null);
            }
        }
        #endregion
    }
}
