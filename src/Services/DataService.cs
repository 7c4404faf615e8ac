/*
 * Stores and reads users, tokens and generic lists in a local store through DataAccess. Every
 * method opens its own DataAccess inside a using block, so the connection is disposed before the
 * method returns. The insert methods replace what is stored: they delete the first existing record
 * of that type, then insert the new one. UpdateUser, InsertUser and InsertToken turn any exception
 * into a failed Response carrying the exception message. The read methods and Save<T> let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlsaLix.Classes;

namespace AlsaLix.Services
{
    public class DataService
    {
        /// <summary>
        /// On success, the Result is the same user object that was passed in. An exception from
        /// opening, updating or disposing the connection becomes IsSuccess false with the exception
        /// message and no Result.
        /// </summary>
        public Response UpdateUser(UserRequest user)
        {
            try
            {
                using (var conn = new DataAccess())
                {
                    conn.Update(user);
                }

                return new Response
                {
                    IsSuccess = true,
                    Message = "Usuario actualizado OK",
                    Result = user
                };

            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsSuccess = false,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Returns whatever First yields. Unlike the update and insert methods, nothing here is
        /// caught, so store errors reach the caller.
        /// </summary>
        public UserRequest GetUser()
        {
            using (var conn = new DataAccess())
            {
                return conn.First<UserRequest>(true);
            }
        }

        public TokenService GetToken()
        {
            using (var conn = new DataAccess())
            {
                return conn.First<TokenService>(true);
            }
        }

        public Response InsertUser(UserRequest user)
        {
            try
            {
                using (var conn = new DataAccess())
                {
                    // Only this one record is deleted before the insert, so any further stored
                    // UserRequest rows stay in place.
                    var oldUser = conn.First<UserRequest>(false);
                    if (oldUser != null)
                    {
                        conn.Delete(oldUser);
                    }
                    conn.Insert(user);
                }

                return new Response
                { 
                IsSuccess = true,
                Message = "Usuario registrado OK",
                Result = user
                };
            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsSuccess = false,
                    Message = ex.Message,
                };
            }
        }

        public Response InsertToken(TokenService token)
        {
            try
            {
                using (var conn = new DataAccess())
                {
                    var oldToken = conn.First<TokenService>(false);
                    if (oldToken != null)
                    {
                        conn.Delete(oldToken);
                    }
                    conn.Insert(token);
                }

                return new Response
                {
                    IsSuccess = true,
                    Message = "Token registrado OK",
                    Result = token
                };
            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsSuccess = false,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Every stored T is deleted, then the items of list are inserted in order; an empty list
        /// simply clears the stored T rows. An exception stops the loops and propagates.
        /// </summary>
        public void Save<T>(List<T> list) where T : class
        {
            using (var conn = new DataAccess())
            {
                var oldList = conn.GetList<T>(false);

                foreach (var item in oldList)
                {
                    conn.Delete<T>(item);
                }

                foreach (var item in list)
                {
                    conn.Insert<T>(item);
                }
            }
        }

        public List<T> Get<T>(bool withChildren) where T : class
        {
            using (var conn = new DataAccess())
            {
                // ToList builds the list before the using block disposes the connection.
                return conn.GetList<T>(withChildren).ToList();
            }
        }
    }
}
