/*
 * Reads and writes public disclosure dossier rows in the PublicDisclosureDossier table. Typed
 * reads, creates, updates and deletes go through one GenericHandler. The two large text columns,
 * MergeDataString and DossierXmlString, are read and written with raw parameterized SQL through a
 * new DBHandler on each call. Save is an upsert: an Id of zero, or an Id with no stored row,
 * creates a new row. An existing row is updated, and the stored row is read back in every case.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
	public class PublicDisclosureDossierHandler
	{
		/// <summary>
		/// Shared by every method below; it maps PublicDisclosureDossier objects to their table.
		/// </summary>
		private readonly GenericHandler<PublicDisclosureDossier> Handler = new GenericHandler<PublicDisclosureDossier>();

	    public PublicDisclosureDossier Get(long id)
	    {
	        return Handler.Get(id);
	    }
	    
	    /// <summary>
	    /// Raw SQL reads only this one column instead of loading the whole dossier through Handler.
	    /// </summary>
	    public string GetMergeData(long id)
	    {
	        var sql = "select MergeDataString from PublicDisclosureDossier where Id = @param1";
	        var dataSet = new DBHandler().SqlQuery(sql, id);
	        // Zero rows and more than one row both count as failure, so an unknown id throws
	        // instead of returning null.
	        if (dataSet.Tables.Count != 1 || dataSet.Tables[0].Rows.Count != 1) throw new UIApplicationException("Cannot find the desired dossier for the public disclosure");
	        var row = dataSet.Tables[0].Rows[0];
	        // A NULL column comes back as null; only a stored value is cast to string.
	        return (string)(row["MergeDataString"] == DBNull.Value ? null : row["MergeDataString"]);
	    }
	
	    public string GetDossierXML(long id)
	    {
	        var sql = "select DossierXmlString from PublicDisclosureDossier where Id = @param1";
	        var dataSet = new DBHandler().SqlQuery(sql, id);
	        if (dataSet.Tables.Count != 1 || dataSet.Tables[0].Rows.Count != 1) throw new UIApplicationException("Cannot find the desired dossier for the public disclosure");
	        var row = dataSet.Tables[0].Rows[0];
	        return (string)(row["DossierXmlString"] == DBNull.Value ? null : row["DossierXmlString"]);
	    }
	
	    /// <summary>
	    /// With Id 0 a row is created and its new key is used. With Id 42 and no row 42, Create
	    /// runs and the returned object carries the new key, not 42. With Id 42 and a stored row,
	    /// the row is updated and row 42 is read back.
	    /// </summary>
	    public PublicDisclosureDossier Save(PublicDisclosureDossier publicDisclosureDossier)
	    {
	        long id = publicDisclosureDossier.Id;
	        if (id == 0)
	            id = (long)Handler.Create(publicDisclosureDossier);
	
	        else
	        {
	            var row = Handler.Get<long>(publicDisclosureDossier.Id, true);
	            if (row == null)
	                id = (long)Handler.Create(publicDisclosureDossier);
	            else
                    Handler.Update(publicDisclosureDossier);
	        }
	
	        return Handler.Get(id);
	    }
	
	    public void SaveDossierMergeData(long id, string mergeData)
	    {
	        // The id is passed first and mergeData second, matching @param1 and @param2; if no row
	        // has that Id, no row is changed.
	        var sql = "update PublicDisclosureDossier set MergeDataString=@param2 where Id = @param1";
	        new DBHandler().ExecuteNonQuery(sql, id, mergeData);
	    }
	
	    public void DeletePublicDisclosureDossier(PublicDisclosureDossier d)
	    {
	        Handler.Delete(d);
	    }
	
	    /// <summary>
	    /// Finder dossiererne til en Public Disclosure's offentlige dokumenter.
	    /// </summary>
	    /// <param name="publicDisclosureId">Public Disclosure's Case_NodeId</param>
	    public List<PublicDisclosureDossier> GetDossiersForPublicDisclosureId(long publicDisclosureId)
	    {
	        return this.Handler.Read("publicDisclosure_Id = @param1", publicDisclosureId);
	    }
	
	    public List<PublicDisclosureDossier> GetPublicDisclosuresForDossier(long dossierNodeId)
	    {
	        return this.Handler.Read("Dossier_NodeId = @param1", dossierNodeId);
	    }
	
	    /// <summary>
	    /// The given ids are matched against the dossier rows' own Id column, not against
	    /// Dossier_NodeId.
	    /// </summary>
	    public List<PublicDisclosureDossier> GetPublicDisclosuresForDossiers(List<long> dossierIds)
	    {
	        return this.Handler.ReadFromIds(dossierIds, "Id");
	    }
	
	    public List<PublicDisclosureDossier> GetFinalizedDossiersFromDossierNodeIds(List<long> dossierNodeIds)
	    {
	        // The ids are matched against Dossier_NodeId.
	        return this.Handler.ReadFromIds(dossierNodeIds, "Dossier_NodeId", 10);
	    }
	}
}
